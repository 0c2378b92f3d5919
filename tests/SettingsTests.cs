using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // The Settings page's jobs (side menu, Settings).
    public class SettingsTests : AppTest
    {
        public SettingsTests(AppFixture app) : base(app) { }

        // A page pushed from Settings by CoreMethods opens and goes back.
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

        // Resync NAPPI Codes (shown by the project's NAPPI setting) queues the category and medicine
        // counts; the background sync runs them from the queue ("What" stored with the action), and their pages;
        // a medicine missing from the device is added beside those it holds.
        [Fact]
        public async Task ResyncNappiCodesDownloadsCategoriesAndMedicines()
        {
            await AtHome();
            var repo = FormTests.Repo;
            await repo.Database.DeleteAllAsync<CYVOVAN.Core.Models.Mobile.MedicineCategory>();
            await repo.Database.DeleteAsync<CYVOVAN.Core.Models.Mobile.Medicine>(System.Guid.Parse("e6000000-0000-4000-8000-000000000002"));
            await Do("tap Settings");
            await Do("tap Resync NAPPI Codes");
            var categories = 0;
            for (var waited = 0; waited < 60 && (categories < 2 || await repo.Database.Table<CYVOVAN.Core.Models.Mobile.Medicine>().CountAsync() < 3); waited++, await Task.Delay(1000))
                categories = await repo.Database.Table<CYVOVAN.Core.Models.Mobile.MedicineCategory>().Where(c => c.MedicineCategoryId == "MedicineCategory").CountAsync();
            Assert.Equal(2, categories);
            Assert.Equal(3, await repo.Database.Table<CYVOVAN.Core.Models.Mobile.Medicine>().CountAsync());
        }

        // Resync Metadata runs the initial sync again (ReinitialiseApp2, the InitialSync visitor) and, once
        // its new config is down, reloading the app brings it back to Home.
        [Fact]
        public async Task ResyncMetadataReloadsTheAppIntoHome()
        {
            await AtHome();
            await Do("tap Settings");
            await Do("tap Resync Metadata");
            (await TestSetup.Dialog("Confirm resync")).Answer("Confirm");
            (await TestSetup.Dialog("Reload app recommended", 120)).Answer("Reload");
            await Finds("View list of Patients", i => i.Tap != null);
            await Shows("Home");
        }

        // Notifications Debug opens its page; Send Data reaches the comms server, whose message comes back
        // through the broker into the page's list.
        [Fact]
        public async Task NotificationsDebugListsTheDataMessageItSent()
        {
            await AtHome();
            await Do("tap Settings");
            await Do("tap Notifications Debug");
            await Shows("Notifications");
            await Do("tap Send Data");
            await Finds("Data message received", i => i.Kind == "item");
            // The test message has no download of its own: it is taken off the sync queue, which other tests read.
            var repo = FormTests.Repo;
            var queued = repo.Database.Table<Torretec.Common.Sync.SyncAction>().Where(a => a.MobileDbType == "TestNotification");
            await FormTests.Eventually(() => queued.CountAsync(), c => c > 0);
            foreach (var action in await queued.ToListAsync()) await repo.Database.DeleteAsync(action);
        }

        // The side menu's Tutorial shows the server's tutorial page; Get Started returns to Home.
        [Fact]
        public async Task TutorialShowsTheServersPageAndGetStartedReturnsHome()
        {
            await AtHome();
            await Do("tap Tutorial");
            await Shows("Tutorial");
            var page = (await Host.Capture()).Items.Single(i => i.Kind == "web").Text;
            Assert.Contains("How the app works", await new System.Net.Http.HttpClient().GetStringAsync(page));
            await Do("tap Get Started");
            await Shows("Home");
        }

        async Task<int> PatientsInDatabase()
        {
            await Do("tap \"View Database Size\"");
            var size = await TestSetup.Dialog("Database size");
            size.Answer("Ok");
            return int.Parse(System.Text.RegularExpressions.Regex.Match(size.Message, @"Patients: (\d+)").Groups[1].Value);
        }

        // The database size counts the downloaded patients; clearing the cached data removes them, and says how
        // many it removed.
        [Fact]
        public async Task ClearedCacheLeavesFewerPatientsInTheDatabaseSize()
        {
            await AtPatientHome("Sipho Dlamini");
            await AtHome();
            await Do("tap Settings");
            var before = await PatientsInDatabase();
            await Do("tap \"Clear Cached Data\"");
            (await TestSetup.Dialog("Confirm Clear data")).Answer("Clear");
            var cleared = await TestSetup.Dialog("Clearing Complete!", 60);
            cleared.Answer("Ok");
            var count = int.Parse(System.Text.RegularExpressions.Regex.Match(cleared.Message, @"Patients cleared: (\d+)").Groups[1].Value);
            Assert.True(count >= 1, cleared.Message);
            Assert.True(await PatientsInDatabase() <= before - count);
        }

        // Outstanding Sync lists what waits to sync, and reports it to the developer.
        [Fact]
        public async Task OutstandingSyncListsAndReportsTheQueue()
        {
            await AtHome();
            await Do("tap Settings");
            await Do("tap \"Outstanding Sync\"");
            await Shows("Sync actions");
            await Finds("item(s) waiting to sync", i => i.Kind == null);
            await Do("tap \"Report Items to developer\"");
            await Finds("Sent to the developer", i => i.Kind == "toast");
        }

        // Test Connection reaches the services API.
        [Fact]
        public async Task ConnectionTestReachesTheApi()
        {
            await AtHome();
            await Do("tap Settings");
            await Do("tap \"Test Connection to API\"");
            var result = await TestSetup.Dialog("Success");
            Assert.Equal("Connection test successfull", result.Message);
            result.Answer("Ok");
        }
    }
}
