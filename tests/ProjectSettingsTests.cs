using System;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // The project's settings (downloaded at sign-in) and what they turn on: the side menu's pages, Home's SOS button.
    public class ProjectSettingsTests : AppTest
    {
        public ProjectSettingsTests(AppFixture app) : base(app) { }

        // The sign-in's project settings download stores the project's setting document, and nothing
        // is left waiting to sync once the queue has run (uploads other jobs queued go with Sync Now).
        [Fact]
        public async Task SignInStoresTheProjectDocumentAndLeavesNothingToSync()
        {
            await AtHome();
            var repo = FormTests.Repo;
            Assert.NotNull(await repo.Database.FindAsync<CYVOVAN.Core.Models.Mobile.ProjectSettingDocument>(Guid.Parse("a3c1e5f7-2b4d-4f60-8e1a-3c5e7a9b1d20")));
            await Do("tap Settings");
            await Do("tap Outstanding Sync");
            await Do("tap Sync Now");
            await Finds("Nothing is waiting to sync", i => true);
        }

        // Privacy Policy shows the project's address, and the project's Terms of Use address adds its
        // menu item, which opens it.
        [Fact]
        public async Task PrivacyPolicyAndTermsOfUseShowTheProjectAddresses()
        {
            await AtHome();
            await Do("tap Privacy Policy");
            await Finds("https://clinic.test/privacy-policy", i => i.Kind == "web");
            await Do("tap Terms of Use");
            await Finds("https://clinic.test/terms-of-use", i => i.Kind == "web");
        }

        // The project's emergency number shows Home's SOS button, which dials it.
        [Fact]
        public async Task SosButtonDialsTheEmergencyNumber()
        {
            await AtHome();
            await Do("tap emergency");
            Assert.True(await Host.WaitFor(s => { lock (Xamarin.Essentials.Launcher.Requests) return Xamarin.Essentials.Launcher.Requests.Contains("dial 10177"); }), (await Host.Capture()).Render());
        }
    }

    // What the project's settings turn on before sign-in and for the patient, each through the launcher run as a
    // user runs it, on a fresh install.
    public class ProjectSettingsLauncherTests
    {
        // The Sign Up view's Privacy Policy link opens the Privacy Policy page.
        [Fact]
        public async Task SignUpPrivacyLinkOpensThePrivacyPolicy()
        {
            using var app = new Launcher();
            Assert.Contains("title: Sign in", await app.Reply());
            await app.Do("tap Sign Up");
            await app.Do("tap Privacy Policy");
            Assert.Contains("title: Privacy Policy", await app.Until("[web] https://"));
        }

        // After the patient's fresh sign-in (their family members' download among its actions), nothing
        // is left waiting to sync once the queue has run.
        [Fact]
        public async Task PatientSignInLeavesNothingToSync()
        {
            using var app = new Launcher();
            await app.SignIn("patient@clinic.test", "Patient1!");
            await app.Until("Educational Articles", 120);
            await app.Do("tap Settings");
            await app.Do("tap Outstanding Sync");
            await app.Do("tap Sync Now");
            await app.Until("Nothing is waiting to sync");
        }

        // The patient's Home has the project's Education articles tile, which opens its address.
        [Fact]
        public async Task EducationArticlesTileOpensTheProjectAddress()
        {
            using var app = new Launcher();
            await app.SignIn("patient@clinic.test", "Patient1!");
            await app.Until("Educational Articles", 120);
            await app.Do("tap Educational Articles");
            await app.Until("[web] https://clinic.test/education-articles");
        }
    }
}
