/*
 * Selects, at startup, which identity server and services API the app talks to, and which screens
 * and links it shows, from the current app configuration environment. Run first returns the shared
 * ProjectSpecificSettings to their defaults, then walks one block per product flag, and each block
 * picks a TokenClientService.Configuration by build config. The blocks are plain ifs, not
 * else-ifs, so if two flags were true at once the later block's configuration would win while both
 * blocks' settings writes would add up. A non-empty DORVELOR_SERVER environment variable is
 * applied last and overrides the addresses chosen above.
 */
using System.Threading.Tasks;
using DorveLor.Bootstrap.Constants;
using Torretec.Common;
using Torretec.Interfaces.Strategy;
using Repository.Models.ViewModels;

namespace DorveLor.Bootstrap
{
    /// <summary>
    /// A startup strategy whose whole effect is writing static shared state:
    /// TokenClientService.Configuration and the ProjectSpecificSettings values that other parts of
    /// the app read later.
    /// </summary>
    public class SetupIdentityConfiguration : IStrategy
    {
        public object Parameter { get; set; }

        public object Result { get; private set; }

        /// <summary>
        /// Runs synchronously and returns an already completed task, so awaiting it adds no delay.
        /// The chosen configuration lives in TokenClientService.Configuration, which is where
        /// callers must read it.
        /// </summary>
        public Task Run(bool backgroundInit = false)
        {
            // The flag blocks below only ever set hide flags to true and assign URLs; they never
            // clear them. This reset is what returns those values to their defaults before the
            // current flags are applied, so it must stay ahead of every block.
            ProjectSpecificSettings.ResetDefaults();

            // This block has branches for Test, Prod, and Dev together with Debug, but none for
            // Demo. In a Demo build it leaves TokenClientService.Configuration as it was before
            // Run.
            if (Constants.Constants.CurrentAppConfigEnvironment.IsLynx)
            {
                // Each branch compares BuildConfig for equality with a different value, and Dev
                // and Debug share one branch. So at most one branch inside a flag block matches,
                // and the order of the branches within a block does not matter.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Test)
                {

                    // Each branch assigns a new IdentityConfiguration instead of editing the
                    // current one, so no field from an earlier assignment carries over. All four
                    // fields must be set here, because the object is replaced whole.
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://test-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://test-api.platform.example/"
                    };
                }

                // Prod under this flag uses the same shared platform addresses as the Pelvalio
                // Prod branch, not the hosted domain that the IsCovid, MELVIRIO and ZENSAVIO Prod
                // branches use.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Prod)
                {

                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://api.platform.example/"
                    };
                }

                // Dev and Debug are checked in a single condition, so both build configs get the
                // same dev sign-in and services addresses.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Dev ||
                    Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Debug)
                {

                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://dev-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://dev-api.platform.example/"
                    };
                }
            }
            
            // Unlike the block above, this one also handles Demo, and its Prod branch points at
            // the hosted domain rather than the shared platform addresses.
            if (Constants.Constants.CurrentAppConfigEnvironment.IsCovid)
            {

                // Test uses the shared test addresses, the same ones used by the Test branches of
                // the IsLynx, Pelvalio, Cyvovan, MELVIRIO and ZENSAVIO blocks.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Test)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://test-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://test-api.platform.example/"
                    };
                }

                // Demo builds get the shared demo addresses here. Flags without a Demo branch
                // leave the configuration untouched in a Demo build.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Demo)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://demo-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://demo-api.platform.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Prod)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://auth.hosted.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://api.hosted.example/"
                    };
                }

                // Dev and Debug share the shared dev addresses, as they do in the IsLynx block.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Dev ||
                    Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Debug)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://dev-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://dev-api.platform.example/"
                    };
                }
            }

            // The privacy policy URL is set before any build config check, so it applies to every
            // build config under this flag. It applies even to a Demo build, which has no branch
            // below.
            if (Constants.Constants.CurrentAppConfigEnvironment.IsFord)
            {
                ProjectSpecificSettings.PrivacyPolicyUrl = "https://www.partner-one.example/privacy-policy/";

                // Test uses the shared test addresses, while Prod and Dev/Debug below use this
                // flag's own domain.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Test)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://test-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://test-api.platform.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Prod)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://idp.partner-one.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://api.partner-one.example/"
                    };
                }

                // Dev and Debug here get exactly the same authority and services API as the Prod
                // branch above, not separate dev addresses. A debug build under this flag
                // therefore signs in against the same server as a Prod build.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Dev ||
                    Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Debug)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://idp.partner-one.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://api.partner-one.example/"
                    };
                }
            }

            // This block covers Demo, Test, Prod, Dev and Debug. Dev and Debug are written as two
            // separate branches with identical values, which behaves the same as the combined
            // condition used in the other blocks.
            if (Constants.Constants.CurrentAppConfigEnvironment.IsPelvalio)
            {
                // Demo is checked first here, but since each branch matches a single distinct
                // value, the order of the branches within the block has no effect.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Demo)
                {

                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://demo-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://demo-api.platform.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Test)
                {

                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://test-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://test-api.platform.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Prod)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://api.platform.example/"
                    };
                }

                // The Dev and Debug branches assign the same dev addresses. A change to one must
                // be copied to the other to keep the two build configs alike.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Dev)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://dev-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://dev-api.platform.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Debug)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://dev-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://dev-api.platform.example/"
                    };
                }
            }

            // Every branch in this block uses this flag's own domain rather than the shared
            // platform addresses, and the services API host differs from the one used by the
            // shared blocks. There is no Demo branch.
            if (Constants.Constants.CurrentAppConfigEnvironment.IsFendabex)
            {

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Test)
                {

                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://test-auth.partner-two.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://test-app.partner-two.example/"
                    };
                }

                // Prod and Test differ only in their host prefixes, so each has its own sign-in
                // and services hosts.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Prod)
                {

                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://auth.partner-two.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://app.partner-two.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Dev ||
                    Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Debug)
                {

                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://dev-auth.partner-two.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://dev-app.partner-two.example/"
                    };
                }
            }
            
            // Only Prod uses this flag's own domain. Test, Demo and Dev/Debug fall back to the
            // shared platform addresses.
            if (Constants.Constants.CurrentAppConfigEnvironment.IsCyvovan)
            {
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Test)
                {

                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://test-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://test-api.platform.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Demo)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://demo-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://demo-api.platform.example/"
                    };
                }

                // The Prod authority and services API sit on a domain that no other block uses.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Prod)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://auth.fund.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://api.fund.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Dev ||
                    Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Debug)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://dev-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://dev-api.platform.example/"
                    };
                }
            }

            // The hide flags are set before the build config checks, so they apply to every build
            // config under this flag. They rely on the earlier ResetDefaults to return them to
            // their defaults when the flag is off.
            if (Constants.Constants.CurrentAppConfigEnvironment.IsMELVIRIO)
            {
                ProjectSpecificSettings.HidePaymentMethods = true;
                ProjectSpecificSettings.HidePaymentOptionsMainMenu = true;
                ProjectSpecificSettings.HidePrivacyPolicyHomePage = true;
                ProjectSpecificSettings.HideSettingsHomePage = true;
                ProjectSpecificSettings.HideTutorial = true;

                // Test and Demo below use the shared platform addresses, while Prod uses the
                // hosted domain, as in the IsCovid block.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Test)
                {

                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://test-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://test-api.platform.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Demo)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://demo-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://demo-api.platform.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Prod)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://auth.hosted.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://api.hosted.example/"
                    };
                }

                // Dev and Debug here point at the stg addresses, unlike the dev addresses that the
                // other shared-platform blocks use for these build configs.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Dev ||
                    Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Debug)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://stg-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://stg-api.platform.example/"
                    };
                }
            }

            // Like the Fendabex block, every branch here uses a dedicated domain, with test, prod
            // and dev hosts. There is no Demo branch.
            if (Constants.Constants.CurrentAppConfigEnvironment.IsBuoyancy)
            {
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Test)
                {

                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://test-auth.partner-three.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://test-app.partner-three.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Prod)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://auth.partner-three.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://app.partner-three.example/"
                    };
                }

                // The combined Dev/Debug condition gives both build configs the dev hosts of this
                // domain.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Dev ||
                    Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Debug)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://dev-auth.partner-three.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://dev-app.partner-three.example/"
                    };
                }
            }

            // This block hides more than the MELVIRIO block does: it also hides the QR code home
            // entries and the history. It also replaces the privacy policy and terms of use URLs
            // and the profile options group name, for every build config under this flag.
            if (Constants.Constants.CurrentAppConfigEnvironment.IsZENSAVIO)
            {
                ProjectSpecificSettings.HidePaymentMethods = true;
                ProjectSpecificSettings.HidePaymentOptionsMainMenu = true;
                ProjectSpecificSettings.HidePrivacyPolicyHomePage = true;
                ProjectSpecificSettings.HideQRCodeHomePage = true;
                ProjectSpecificSettings.HideQRCodeSPHomePage = true;
                ProjectSpecificSettings.HideSettingsHomePage = true;
                ProjectSpecificSettings.HideTutorial = true;
                ProjectSpecificSettings.HideHistory = true;
                // The interpolated strings contain no placeholders, so they are plain constant
                // URLs and text. A value put in braces here would be substituted.
                ProjectSpecificSettings.PrivacyPolicyUrl = $"https://c19.partner-four.example/Privacy";
                ProjectSpecificSettings.TermsOfUseUrl = $"https://c19.partner-four.example/ToU";
                ProjectSpecificSettings.ProfileOptionsGroupName = $"Member Options";

                // The build config branches repeat the MELVIRIO pattern, except that Dev/Debug
                // uses the dev addresses, not the stg ones.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Test)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://test-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://test-api.platform.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Demo)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://demo-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://demo-api.platform.example/"
                    };
                }

                // Prod shares the hosted domain with the IsCovid and MELVIRIO Prod branches.
                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Prod)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://auth.hosted.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://api.hosted.example/"
                    };
                }

                if (Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Dev ||
                    Constants.Constants.CurrentAppConfigEnvironment.BuildConfig == Constants.Constants.BuildConfig.Debug)
                {
                    TokenClientService.Configuration = new IdentityConfiguration
                    {
                        Authority = "https://dev-auth.platform.example",
                        ClientId = "<client-id>",
                        ClientSecret = "<client-secret>",
                        ServicesApi = "https://dev-api.platform.example/"
                    };
                }
            }

            // DORVELOR_SERVER points sign-in and the services API at a server of this machine; unset, the addresses above stand.
            var server = System.Environment.GetEnvironmentVariable("DORVELOR_SERVER");
            // An empty value is treated the same as an unset one, so setting the variable to an
            // empty string does not override anything.
            if (!string.IsNullOrEmpty(server))
            {
                TokenClientService.Configuration.Authority = server;
                TokenClientService.Configuration.ServicesApi = server + "/";
            }

            // Task.FromResult(true) builds a completed Task of bool that is returned as a plain
            // Task, so the true value is not visible to callers through this signature.
            return Task.FromResult(true);
        }
    }
}
