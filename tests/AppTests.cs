using System;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // The app started once per process through the launcher, as Android starts it.
    public class AppFixture : IAsyncLifetime
    {
        public Host Host { get; } = new Host();
        public Screen FirstScreen { get; private set; }

        public async Task InitializeAsync()
        {
            await Host.StartAsync();
            FirstScreen = await Host.Capture();
        }

        public Task DisposeAsync() => Task.CompletedTask;
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    [Collection("App")]
    public class AppTests
    {
        readonly AppFixture _app;

        public AppTests(AppFixture app) { _app = app; }

        // A user's command on the launcher; it must find what it names.
        async Task Do(string command)
        {
            var reply = await _app.Host.Command(command);
            Assert.False(reply == null || reply.StartsWith("nothing on the screen"), command + Environment.NewLine + reply);
        }

        static async Task Shows(string title, int seconds = 60) =>
            Assert.True(await Host.WaitFor(s => s.Header.Contains("title: " + title), seconds * 1000), (await Host.Capture()).Render());

        // Something the screen must come to hold, found as a user's command would find it.
        static async Task Finds(string text, Func<Screen.Item, bool> can) =>
            Assert.True(await Host.WaitFor(s => s.Find(text, can) != null), (await Host.Capture()).Render());

        // Issue 10: with a fresh data folder the app opens on the sign-in screen.
        [Fact]
        public void StartShowsTheSignInScreen()
        {
            Assert.Contains("title: Sign in", _app.FirstScreen.Header);
            Assert.Contains(_app.FirstScreen.Items, i => i.Kind == "button" && i.Text == "Login");
        }

        // Sign-in, the initial sync and the shell; the menu's Settings page, a page pushed from it by
        // CoreMethods (issue 6), a flow completed through its confirm dialog, and a patient's context menu.
        [Fact]
        public async Task PractitionerSignsInAndSendsDataForReviewFromSettings()
        {
            await Do("type Username practitioner@clinic.test");
            await Do("type Password Practitioner1!");
            await Do("tap Login");
            await Shows("Home", 90);

            await Do("tap Settings");
            await Shows("Settings");
            await Do("tap Network share settings");
            await Shows("Network Share Settings");
            await Do("back");
            Assert.True(await Host.WaitFor(s => !s.Header.Contains("title: Network Share Settings")), (await Host.Capture()).Render());

            await Do("tap Send data for review");
            (await TestSetup.Dialog("Long process")).Answer("Ok");

            var results = await TestSetup.Dialog("Results", 60);
            Assert.Contains("Patients: True", results.Message);
            results.Answer("Ok");

            // Issue 12: choosing a patient from the side menu's list sends the app's patient message,
            // and the side menu becomes that patient's context menu, whose items open their pages.
            await Do("tap Patients");
            await Finds("Thandi Nkosi", i => i.Tap != null);
            await Do("tap Thandi Nkosi");
            await Finds("View Patient documents", i => i.Tap != null);
            await Do("tap Patient Home");
            await Shows("Patient Home");

            // Issues 12 and 14: a patient found online, downloaded by their home page; their consultation's
            // context menu opens a form whose saving queues the worklist export, which puts their row on the share.
            await Do("back");
            await Finds("Patients", i => i.Tap != null);
            await Do("tap Patients");
            await Do("type \"Find Patients\" Sipho");
            await Finds("Sipho Dlamini", i => i.Tap != null);
            await Do("tap Sipho Dlamini");
            await Do("tap Patient Home");
            await Shows("Patient Home");
            // Issue 12: the details page shows the downloaded patient; saving it keeps the lookups picked on it and goes home.
            await Do("tap Patient Details");
            Assert.True(await Host.WaitFor(s => s.Find("First Name", i => i.Type != null)?.Text == "First Name: Sipho"), (await Host.Capture()).Render());
            foreach (var pick in new[] { "Title Mr", "\"Identification Type\" \"South African ID\"", "\"Gender at Birth\" Male", "Nationality \"South African\"", "Race African", "\"Home Language\" English" })
                await Do("pick " + pick);
            await Do("type \"Cell Number\" 0820000002");
            await Do("tap Save");
            var repo = FreshMvvm.FreshIOC.Container.Resolve<Torretec.Interfaces.IRepoService<SQLite.SQLiteAsyncConnection>>();
            Guid? gender = null;
            for (var waited = 0; waited < 30 && gender == null; waited++, await Task.Delay(1000))
                gender = (await repo.Database.FindAsync<CYVOVAN.Core.Models.Mobile.Patient>(Guid.Parse("8d7e6f50-4a3b-4c2d-9e1f-0a1b2c3d4e02")))?.Gender;
            Assert.Equal(Guid.Parse("b2000000-0000-4000-9000-000000000001"), gender);
            await Shows("Patient Home");
            await Do("tap Consultation History");
            await Finds("05 Jan 2026", i => i.Tap != null);
            await Do("tap 05 Jan 2026");
            await Finds("Chest X-ray", i => i.Tap != null);
            await Do("tap Chest X-ray");
            await Finds("Barcode", i => i.Type != null);
            await Do("type Barcode TB" + Guid.NewGuid().ToString("N").Substring(0, 6));
            WorklistTests.OnShare(delete: true);
            await Do("tap Save");
            string name = null;
            for (var waited = 0; waited < 60 && name == null; waited++, await Task.Delay(1000))
                try { name = WorklistTests.OnShare().RowsUsed().Single(r => r.Cell(1).GetString().StartsWith("9005045800082-")).Cell(3).GetString(); }
                catch (Exception) { }
            Assert.Equal("Dlamini^Sipho", name);
            // A form's picker offers the values of its questionnaire lookup group.
            await Do("tap Symptoms");
            Assert.True(await Host.WaitFor(s => s.Find("Gender", i => i.Pick != null)?.Text.EndsWith("(Male, Female)") == true), (await Host.Capture()).Render());

            // Issue 12: a saved woundcare assessment adds the consultation's wound and progress lists; a wound
            // saved from its form, with the looked-up location, category and types, is listed there.
            await Do("tap Woundcare Assessment");
            await Finds("Hospital", i => i.Pick != null);
            foreach (var field in new[] { "Pr No", "Referring Dr", "Assessment Done by", "Territory Manager", "Ward", "Location" })
                await Do($"type \"{field}\" 7");
            await Do("pick \"Sales Territory\" \"Gauteng North\"");
            await Do("pick Hospital \"Steve Biko Hospital\"");
            await Do("tap Save");
            await Finds("Assessment Wound List", i => i.Tap != null);
            await Do("tap Wounds");
            await Do("tap \"Add new  Wound\"");
            await Finds("Wound Category", i => i.Pick != null);
            await Do("pick \"Wound Location\" \"Left heel\"");
            await Do("pick \"Wound Category\" Ulcer");
            foreach (var tap in new[] { "Wound Type", "Pressure ulcer", "Wound Sub Type", "Stage 2" })
                await Do($"tap \"{tap}\"");
            foreach (var field in new[] { "Primary Diagnosis", "Secondary Diagnosis", "ICD10 Codes", "PMB" })
                await Do($"type \"{field}\" 7");
            await Do("tap Save");
            await Finds("Pressure ulcer", i => i.Kind == "tap");

            // Issue 13: a notification tap naming the patient's consultation that awaits payment opens its menu;
            // its status page asks for the card payment, whose checkout is left unpaid, and the page says so.
            for (var i = 0; i < 4 && (await Host.Capture()).Find("Patients", s => s.Tap != null) == null; i++)
                await Do("back");
            await Do("intent [{\"Type\":\"Consultation\",\"AffectedId\":\"e3000000-0000-4000-8000-000000000002\"}]");
            await Finds("Consultation Status", i => i.Tap != null);
            await Do("tap Consultation Status");
            (await TestSetup.Dialog("No payment details stored")).Answer("Ok");
            (await TestSetup.Dialog("No payment details stored")).Answer("Cancel");
            await Finds("Payment Required", i => i.Kind == null);
        }
    }
}
