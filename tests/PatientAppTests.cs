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
            Assert.Contains("title: Sign in", await App.Reply());
            await App.Do("type Username patient@clinic.test");
            await App.Do("type Password Patient1!");
            await App.Do("tap Login");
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

        // Issue 27: the Consultation History tile opens the history of the patient's profile.
        [Fact]
        public async Task ConsultationHistoryTileOpensTheHistory()
        {
            await AtHome();
            await App.Do("tap \"Consultation History\"");
            await App.Until("title: Consultation History");
        }

        // Issue 27: the Screening tile, titled by its group's text, opens a consultation whose menu holds its
        // questionnaire, and that opens.
        [Fact]
        public async Task ScreeningTileOpensItsQuestionnaire()
        {
            await AtHome();
            await App.Do("tap Symptoms");
            await App.Until("title: New Consultation");
            await App.Do("tap Symptoms");
            await App.Until("Do you have a fever?");
        }
    }
}
