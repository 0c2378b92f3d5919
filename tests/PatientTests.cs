using System;
using System.Threading.Tasks;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // The patient jobs: the side menu's patient list, the online search, a patient's home and details.
    public class PatientTests : AppTest
    {
        public PatientTests(AppFixture app) : base(app) { }

        // Issue 12: choosing a patient from the side menu's list sends the app's patient message, and the side
        // menu becomes that patient's context menu, whose items open their pages.
        [Fact]
        public async Task PatientFromTheListOpensTheirContextMenu()
        {
            await AtHome();
            await Do("tap Patients");
            await Do("type \"Find Patients\" Thandi");
            await Finds("Thandi Nkosi", i => i.Tap != null);
            await Do("tap Thandi Nkosi");
            await Finds("View Patient documents", i => i.Tap != null);
            await Do("tap Patient Home");
            await Shows("Patient Home");
        }

        // Issue 12: a patient found online is downloaded by their home page; the details page shows them, and
        // saving it keeps the lookups picked on it and goes home.
        [Fact]
        public async Task PatientFoundOnlineIsDownloadedAndTheirDetailsSave()
        {
            await AtPatientHome("Sipho Dlamini");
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
        }
    }
}
