using System.Threading.Tasks;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // The Settings page's jobs (side menu, Settings).
    public class SettingsTests : AppTest
    {
        public SettingsTests(AppFixture app) : base(app) { }

        // A page pushed from Settings by CoreMethods (issue 6) opens and goes back.
        [Fact]
        public async Task NetworkShareSettingsOpenAndGoBack()
        {
            await AtHome();
            await Do("tap Settings");
            await Shows("Settings");
            await Do("tap Network share settings");
            await Shows("Network Share Settings");
            await Do("back");
            Assert.True(await Host.WaitFor(s => !s.Header.Contains("title: Network Share Settings")), (await Host.Capture()).Render());
        }

        // A flow completed through its confirm dialog: the local data goes up for review.
        [Fact]
        public async Task SendDataForReviewReportsWhatWasSent()
        {
            await AtHome();
            await Do("tap Settings");
            await Do("tap Send data for review");
            (await TestSetup.Dialog("Long process")).Answer("Ok");

            var results = await TestSetup.Dialog("Results", 60);
            Assert.Contains("Patients: True", results.Message);
            results.Answer("Ok");
        }
    }
}
