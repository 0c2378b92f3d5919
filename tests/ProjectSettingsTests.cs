using System;
using System.Threading.Tasks;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // The project's settings (downloaded at sign-in) and what they turn on in the side menu.
    public class ProjectSettingsTests : AppTest
    {
        public ProjectSettingsTests(AppFixture app) : base(app) { }

        // Issue 22: the sign-in's project settings download stores the project's setting document, and nothing
        // is left waiting to sync once the queue has run (uploads other jobs queued go with Sync Now).
        [Fact]
        public async Task SignInStoresTheProjectDocumentAndLeavesNothingToSync()
        {
            await AtHome();
            var repo = FreshMvvm.FreshIOC.Container.Resolve<Torretec.Interfaces.IRepoService<SQLite.SQLiteAsyncConnection>>();
            Assert.NotNull(await repo.Database.FindAsync<CYVOVAN.Core.Models.Mobile.ProjectSettingDocument>(Guid.Parse("a3c1e5f7-2b4d-4f60-8e1a-3c5e7a9b1d20")));
            await Do("tap Settings");
            await Do("tap Outstanding Sync");
            await Do("tap Sync Now");
            await Finds("Nothing is waiting to sync", i => true);
        }

        // Issue 22: the project's Terms of Use address adds its menu item, which opens its page.
        [Fact]
        public async Task TermsOfUseOpensFromTheMenu()
        {
            await AtHome();
            await Do("tap Terms of Use");
            await Shows("Terms of Use");
        }
    }
}
