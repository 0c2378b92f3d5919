using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace DorveLor.Tests
{
    // The seed patient signed in to the launcher run as a child process; the sign-in's history download brings their
    // profile (the Home tiles below need it).
    public class PatientAppFixture : IAsyncLifetime
    {
        internal Launcher App { get; } = new Launcher();

        public async Task InitializeAsync()
        {
            await App.SignIn("patient@clinic.test", "Patient1!");
            await App.Until("Add Profile", 120);
        }

        public Task DisposeAsync()
        {
            App.Dispose();
            return Task.CompletedTask;
        }
    }

    // The patient's own Home tiles.
    public class PatientAppTests : IClassFixture<PatientAppFixture>
    {
        readonly Launcher App;

        public PatientAppTests(PatientAppFixture patient) { App = patient.App; }

        async Task AtHome()
        {
            for (var i = 0; i < 5 && !(await App.Do("screen")).Contains("Add Profile"); i++)
                await App.Do("back");
            await App.Until("Add Profile");
        }

        // The Consultation History tile opens the history of the patient's profile.
        [Fact]
        public async Task ConsultationHistoryTileOpensTheHistory()
        {
            await AtHome();
            await App.Do("tap \"Consultation History\"");
            await App.Until("title: Consultation History");
        }

        // The Screening tile, titled by its group's text, opens a consultation whose menu holds its
        // questionnaire, and that opens.
        [Fact]
        public async Task ScreeningTileOpensItsQuestionnaire()
        {
            await AtHome();
            await App.Do("tap Symptoms");
            await App.Until("Consultation Type: General consultation");
            await App.Do("tap Symptoms");
            await App.Until("Do you have a fever?");
        }

        // The consultation type's tile starts a consultation in memory; its details page shows the type,
        // and Save creates it on the server.
        [Fact]
        public async Task ConsultationTypeTileCreatesTheConsultation()
        {
            await AtHome();
            await App.Do("tap \"General consultation\"");
            await App.Until("Consultation Type: General consultation");
            await App.Do("tap Update");
            using var http = await Launcher.AsPractitioner();
            Assert.True(await FormTests.Eventually(async () => Newtonsoft.Json.Linq.JObject.Parse(await http.GetStringAsync(TestSetup.Server + "/api/patient/lastModifiedWithConsultations/8d7e6f50-4a3b-4c2d-9e1f-0a1b2c3d4e02"))["Consultations"]
                .Any(c => (string)c["RequestedById"] == "8d7e6f50-4a3b-4c2d-9e1f-0a1b2c3d4e02"), created => created));
        }
    }
}
