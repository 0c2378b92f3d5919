using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // The app started once per process through the launcher, as Android starts it.
    public class AppFixture : IAsyncLifetime
    {
        public Host Host { get; } = new Host();

        public Task InitializeAsync() => Host.StartAsync();

        public Task DisposeAsync() => Task.CompletedTask;
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    // A job of the app, worked through the launcher's commands as a user would. Each test brings the app to the
    // state it needs through the app's own screens: signed in on Home, or a downloaded patient's home page.
    [Collection("App")]
    public abstract class AppTest
    {
        protected readonly AppFixture App;

        protected AppTest(AppFixture app) { App = app; }

        // A user's command on the launcher; it must find what it names.
        protected async Task Do(string command)
        {
            var reply = await App.Host.Command(command);
            Assert.False(reply == null || reply.StartsWith("nothing on the screen"), command + Environment.NewLine + reply);
        }

        protected static async Task Shows(string title, int seconds = 60) =>
            Assert.True(await Host.WaitFor(s => s.Header.Contains("title: " + title), seconds * 1000), (await Host.Capture()).Render());

        // Something the screen must come to hold, found as a user's command would find it.
        protected static async Task Finds(string text, Func<Screen.Item, bool> can) =>
            Assert.True(await Host.WaitFor(s => s.Find(text, can) != null), (await Host.Capture()).Render());

        // Taps an item once the screen holds it tappable.
        protected async Task Taps(string text)
        {
            await Finds(text, i => i.Tap != null);
            await Do($"tap \"{text}\"");
        }

        static bool AtMainMenu(Screen s) => s.Header.Contains("title: Home") && s.Find("View list of Patients", i => i.Tap != null) != null && s.Find("Patient Home", i => i.Tap != null) == null;

        // Signed in as the practitioner, on Home with the side menu. The first time it signs in (the initial sync
        // runs); later it closes what a test left open (a form's changes ignored) and goes back to Home.
        protected async Task AtHome()
        {
            if ((await Host.Capture()).Header.Contains("title: Sign in"))
            {
                await Do("type Username practitioner@clinic.test");
                await Do("type Password Practitioner1!");
                await Do("tap Login");
                await Host.WaitFor(AtMainMenu, 90000);
            }
            // A popup a test left open (some block the back button) is closed first.
            await await Xamarin.Forms.Platform.Android.MainLoop.InvokeAsync(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false));
            for (var i = 0; i < 10 && !AtMainMenu(await Host.Capture()); i++)
            {
                foreach (var dialog in UserDialogs.Open.ToList()) dialog.Answer(dialog.Choices.Contains("Ignore Changes") ? "Ignore Changes" : dialog.Choices.Last());
                await Do("back");
            }
            Assert.True(AtMainMenu(await Host.Capture()), (await Host.Capture()).Render());
        }

        // A seed patient's home page, after the online search found them and the page downloaded them.
        protected async Task AtPatientHome(string name)
        {
            await AtHome();
            await Do("tap Patients");
            await Do($"type \"Find Patients\" {name.Split(' ')[0]}");
            await Taps(name);
            await Do("tap Patient Home");
            await Shows("Patient Home");
        }

        // A consultation of a patient's history (Sipho's unless named), with its menu of forms.
        protected async Task AtConsultation(string date, string patient = "Sipho Dlamini")
        {
            await AtPatientHome(patient);
            await Do("tap Consultation History");
            await Taps(date);
        }
    }

    public class StartTests : AppTest
    {
        public StartTests(AppFixture app) : base(app) { }

        // Sign-in and the initial sync end on Home with the practitioner's side menu.
        [Fact]
        public async Task PractitionerSignsInToHome()
        {
            await AtHome();
            await Finds("Scheduled Consultations", i => i.Tap != null);
        }
    }
}
