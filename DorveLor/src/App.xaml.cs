/*
 * Starts the Xamarin.Forms application. Each constructor applies device flags, build configuration
 * and theme colours, then blocks until the service container is initialised, after which SetupApp
 * prepares the database and chooses the first page. SetupDatabase resolves the shared services and
 * creates tables, returning a pair of flags that BuildNavigationStacks turns into a loading,
 * sign-in or main shell stack. Static members hold the current project, organisation and patient
 * context, LoadOrgPermissions fills the static permission list, and Restart swaps in a fresh shell
 * container. Connectivity changes restart the message broker and run a sync when internet returns,
 * and unobserved task exceptions are reported to App Center.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Torretec.Common;
using Torretec.Common.PushNotifications;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Dynamic;
using FreshMvvm;
using SQLite;
using Repository;
using Repository.Models.ViewModels;
using FreshTinyIoC;
using System.ComponentModel;
using Torretec.Common.Helpers;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.PageModels;
using DorveLor.Providers.Interfaces;
using DorveLor.Bootstrap;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using ZXing.Client.Result;
using DorveLor.Core.Controls.Models;
using DLToolkit;
using DLToolkit.Forms.Controls;
using System.Runtime.InteropServices;
using Rg.Plugins.Popup.Services;
using CYVOVAN.Core.Models;
using DorveLor.Core.Controls.Models.Custom;
using Lottie.Forms;
using SkiaSharp.Views.Forms;
using static FFImageLoading.Forms.CachedImage;
using FFImageLoading;
using Acr.UserDialogs;
using IdentityModel;
using static System.Environment;

namespace DorveLor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application    
    {
        #region Properties
        public static string AppName { get => "CYVOVAN"; }

        public static Guid? SelectedProjectId { get; set; } 
        /// <summary>
        /// LoadOrgPermissions uses this both to filter new-format permission rows and as the
        /// organisation stamped on legacy entries, where null becomes Guid.Empty.
        /// </summary>
        public static Guid? SelectedOrganisationId { get; set; } 
        public static Guid? AppId { get; set; } 
        public static string PatientDisplayName { get; set; }

        public static string PatientDisplayNameMultiple { get; set; }

        // Services resolved in SetupDatabase, used by SetupBackgroundTasks.
        private IRepoService<SQLiteAsyncConnection> _repoProvider;
        private ICredentialService _creds;
        private ISelectedUser _selectedUser;
        private IWebApiComms _comms;

        /// <summary>
        /// Looks the provider up in the container on every call instead of keeping a reference, so
        /// callers always get whatever is currently registered.
        /// </summary>
        public static ISyncDataProvider<SyncAction> ResolveSyncManager() => FreshIOC.Container.Resolve<ISyncDataProvider<SyncAction>>();

        public static ISelectedUser PatientCredentials => FreshIOC.Container.Resolve<ISelectedUser>();
        #endregion

        #region App Setup

        /// <summary>
        /// SetupApp resolves services from the container, so it can only run after BootstrapRunner
        /// has finished initialising below.
        /// </summary>
        public App()
        {

            //Flag the app to use the newer theming features of Xamarin Forms.
            Device.SetFlags(new List<string>()
            {
                "AppTheme_Experimental",
            });

            //Initialise ComponentBuilder for the project
            InitializeComponent();
            // Added after InitializeComponent so the entry is placed into the dictionary the XAML
            // load produced.
            Resources["PageWithNavBarTemplate"] = CreateBottomBarTemplate();

            // Defaults to true when the preference was never saved. The value is later passed to
            // MessageBrokerImplementation.Start when connectivity returns. Only this constructor
            // reads it.
            UseWSO2 = Xamarin.Essentials.Preferences.Get("UserWSO2", true);

            //Setup Builder Class
            Bootstrap.SetupBuildConfig.Run();

            App.SetThemeColors();

            //Register Services
            var setupServices = System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                // StartNew with an async lambda yields a nested task, and the double .Result waits
                // for the inner one. The constructor therefore blocks until Initialise has really
                // completed, not just until it has started.
                await BootstrapRunner.Instance.Initialise(false);                
                return true;
            }).Result.Result;

            // Passing null means no pending notification actions accompany a normal launch.
            SetupApp(null);

            // Fire-and-forget and not awaited. It runs only after SetupApp has returned, which
            // clears the sync provider's wait for app loading.
            System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                var SyncProvider = FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>();
                SyncProvider.BlockTillAppIsLoaded = false;
            });

        }

        /// <summary>
        /// Sets all the theming colors by overriding the application resource dictionary
        /// </summary>
        public static void SetThemeColors()
        {
            // Every key is set from a hex string in ProjectSpecificSettings through App.Current,
            // which the Application base constructor has already set when the constructors call
            // this. Views that look these keys up as dynamic resources pick up the new values.
            App.Current.Resources["PrimaryBlue"] = Xamarin.Forms.Color.FromHex ( ProjectSpecificSettings.PrimaryBlue);
            App.Current.Resources["SecondaryBlue"] = Xamarin.Forms.Color.FromHex(ProjectSpecificSettings.SecondaryBlue);
            App.Current.Resources["TertiaryBlue"] = Xamarin.Forms.Color.FromHex(ProjectSpecificSettings.TertiaryBlue);
            App.Current.Resources["BackgroundColor"] = Xamarin.Forms.Color.FromHex(ProjectSpecificSettings.BackgroundColor);
            App.Current.Resources ["PrimaryColor"] = Xamarin.Forms.Color.FromHex(ProjectSpecificSettings.PrimaryColor);
            App.Current.Resources["AccentColor"] = Xamarin.Forms.Color.FromHex(ProjectSpecificSettings.AccentColor);
            App.Current.Resources["GroupHeaderColor"] = Xamarin.Forms.Color.FromHex(ProjectSpecificSettings.GroupHeaderColor);            
        }

        /// <summary>
        /// Create the app with a set of notifications. We'll still need to setup the app.
        /// This calls the normal construct.
        /// </summary>
        /// <param name="notificationAction"></param>
        public App(List<VMMessageAction> notificationAction)
        {
            // Sets the same device flags, build config and theme colours as the parameterless
            // constructor. The flags below can then override some of those colours.
            Device.SetFlags(new List<string>()
            {
                "AppTheme_Experimental",
            });

            InitializeComponent();

            Bootstrap.SetupBuildConfig.Run();

            App.SetThemeColors();
            // Unlike the parameterless constructor, this one adds the template after the theme
            // colours and does not read the UserWSO2 preference.
            Resources["PageWithNavBarTemplate"] = CreateBottomBarTemplate();

            // Replaces six of the seven colours SetThemeColors just set with a fixed palette.
            // GroupHeaderColor keeps its project value.
            if (Constants.CurrentAppConfigEnvironment.IsFendabex)
            {
                App.Current.Resources["PrimaryBlue"] = Xamarin.Forms.Color.FromHex("#00ADB1");
                App.Current.Resources["SecondaryBlue"] = Xamarin.Forms.Color.FromHex("#049598");
                App.Current.Resources["TertiaryBlue"] = Xamarin.Forms.Color.FromHex("#037b7d");
                App.Current.Resources["BackgroundColor"] = Xamarin.Forms.Color.FromHex("#F4F6FA");
                App.Current.Resources["PrimaryColor"] = Xamarin.Forms.Color.FromHex("#00ADB1");
                App.Current.Resources["AccentColor"] = Xamarin.Forms.Color.FromHex("#25c2c5");

            }

            // Writes exactly the same palette as the previous branch, so the result is identical
            // if both environment flags are set.
            if (Constants.CurrentAppConfigEnvironment.IsBuoyancy)
            {

                App.Current.Resources["PrimaryBlue"] = Xamarin.Forms.Color.FromHex("#00ADB1");
                App.Current.Resources["SecondaryBlue"] = Xamarin.Forms.Color.FromHex("#049598");
                App.Current.Resources["TertiaryBlue"] = Xamarin.Forms.Color.FromHex("#037b7d");
                App.Current.Resources["BackgroundColor"] = Xamarin.Forms.Color.FromHex("#F4F6FA");
                App.Current.Resources["PrimaryColor"] = Xamarin.Forms.Color.FromHex("#00ADB1");
                App.Current.Resources["AccentColor"] = Xamarin.Forms.Color.FromHex("#25c2c5");

            }

            // Same blocking wait as the parameterless constructor: the double .Result holds the
            // constructor until initialisation completes.
            var setupServices = System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                await BootstrapRunner.Instance.Initialise(false);                
                return true;
            }).Result.Result;

            SetupApp(notificationAction);

            System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                var SyncProvider = FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>();
                SyncProvider.BlockTillAppIsLoaded = false;
            });
        }

        public static async Task<bool> LoadOrgPermissions (Guid? userId, IRepoService<SQLiteAsyncConnection> _repo, bool includeAll = false)
        {
            // Reset first, so a query that throws or returns nothing leaves an empty list rather
            // than the previous user's permissions.
            App.UserPermissionWithRights = new List<PermissionWithRights>();

            // The stored preference picks the storage format. It is false when never set, so the
            // legacy table is the default.
            var newPermissionsFormat = Xamarin.Essentials.Preferences.Get("UseNewPermissionFormat", false);
            if (newPermissionsFormat)
            {
                // With includeAll the organisation filter is bypassed and rows for every
                // organisation of the user are returned. Otherwise only rows for the currently
                // selected organisation are loaded.
                App.UserPermissionWithRights = await _repo.Database.Table<PermissionWithRights>().Where(o => o.UserId == userId && (includeAll || o.OrganisationId == App.SelectedOrganisationId)).ToListAsync();
            }
            else
            {
                // Legacy rows carry only a permission name. Every row for the user is read, and
                // the names are projected into a list.
                var legacyUserPermissions = (await _repo.Database.Table<UserPermission>().Where(o => o.UserId == userId).ToListAsync()).Select(o => o.Name).ToList();

                foreach (var perm in legacyUserPermissions){
                    // A name that matches a PermissionList member becomes one entry with full
                    // rights, and any other name is dropped silently. Repeated names produce
                    // repeated entries.
                    if (Enum.TryParse(typeof(PermissionList), perm, out var conv))
                    {
                        App.UserPermissionWithRights.Add(new PermissionWithRights()
                        {
                            OrganisationId = App.SelectedOrganisationId ?? Guid.Empty,
                            Permission = (PermissionList)conv,
                            Rights = PermissionRights.All,
                            UserId = userId
                        });
                    }
                }
            }

            // The result is true on every path that does not throw, so callers learn nothing about
            // whether any permissions were found.
            return true;
        }

        /// <summary>
        /// Setup the app without first notifications
        /// </summary>
        private void SetupApp(List<VMMessageAction> notificationAction)
        {
            // Only the calling thread's culture is fixed to en-US. Threads started later by the
            // Task.Factory calls are not changed by these lines.
            var englishCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = englishCulture;
            Thread.CurrentThread.CurrentUICulture = englishCulture;

            #region Database Setup
            // SetupDatabase is async, so StartNew wraps it in a nested task. The Result.Result on
            // the next line waits for the inner task and yields its tuple.
            var setupDatabase = System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                return await SetupDatabase();
            });
            #endregion

            // The tuple's first flag picks between the login stack and a signed-in start, and the
            // second picks between the loading shell and the sign-in page that completes login
            // itself.
            BuildNavigationStacks(setupDatabase.Result.Result, notificationAction);

            //Initialise Lib for custom scollers.
            FlowListView.Init();

            //Catch Unobserved Task Exceptions
            TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
            {
                try
                {
                    // Marking the exception observed stops it from escalating to process
                    // termination once the faulted task is collected.
                    eventArgs.SetObserved();
                    // The predicate returns true for each inner exception, so Handle treats all of
                    // them as handled and rethrows nothing.
                    eventArgs.Exception.Handle((ex) =>
                    {
                        if (ex != null)
                        {
                            // Each non-null inner exception is reported to App Center with a
                            // marker property. This also catches faults from the fire-and-forget
                            // tasks started elsewhere in the class, such as the sync in
                            // Current_ConnectivityChanged.
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string>()
                            {
                                {"Exception Handled", "" }
                            });
                            Console.WriteLine("Exception type: {0}", ex?.GetType());
                        }

                        // The catch around this block swallows any failure in reporting, so the
                        // handler itself never throws.
                        return true;
                    });
                }
                catch
                {
                }
            };


            // TaskScheduler.UnobservedTaskException and Connectivity.ConnectivityChanged are
            // static events, so each App instance constructed adds its own handlers.
            SetupBackroundServices();   
        }


        public async Task<bool> IsInitialSyncComplete(IRepoService<SQLiteAsyncConnection> _repoProvider)
        {
            // Counts unprocessed actions in the initial-sync group. The result is also true when
            // no such actions were ever queued.
            var syncActions = await _repoProvider.Database.Table<SyncAction>().Where(o => o.GroupingId == Constants.CustomSyncActions.InitialSync && !o.Processed).CountAsync();

            return syncActions == 0;
        }


        /// <summary>
        /// Resolve the services needed and set up the database tables
        /// </summary>
        private async Task<Tuple<bool, bool>> SetupDatabase()
        {
            // These assignments fill the instance fields that Current_ConnectivityChanged and
            // other members rely on, so SetupDatabase must run before them.
            _repoProvider = FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();
            _creds = FreshIOC.Container.Resolve<ICredentialService>();
            var _api = FreshIOC.Container.Resolve<IWebApiComms>();
            _selectedUser = FreshIOC.Container.Resolve<ISelectedUser>();
            _comms = FreshIOC.Container.Resolve<IWebApiComms>();        
            // The project id is pushed into the web API client before any table setup or sync can
            // use it.
            _comms.ProjectId = Constants.Config.ProjectId;

            var success = System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                // The existing-user and started flags come from SetupTables. Awaiting
                // success.Result blocks until StartNew hands back the inner task, then awaits that
                // task.
                return await Core.Services.DatabaseService.DatabaseSetup.SetupTables(false, false);
            });
            //return a tuple containing the app started and existing login value
            return await success.Result;
        }
        #endregion

        #region NavStack

        /// <summary>
        /// Restart the application normally by resetting all the navigation stacks
        /// </summary>
        public static void Restart(bool setBase = true)
        {
            // The direct cast assumes the registered container is a ShellMasterDetailContainer,
            // and an InvalidCastException is thrown otherwise.
            var shell = ((ShellMasterDetailContainer)FreshIOC.Container.Resolve<IShellMasterDetailContainer>());

            foreach (var p in shell.Pages)
            {
                // Clearing binding contexts and the current page's content detaches the old pages
                // from their page models before the page collections are cleared.
                p.Value.BindingContext = null;

                if (p.Value is NavigationPage)
                {
                    if (((NavigationPage)p.Value).CurrentPage != null)
                    {
                        ((NavigationPage)p.Value).CurrentPage.BindingContext = null;
                        if (((NavigationPage)p.Value).CurrentPage is ContentPage contentPage)
                            contentPage.Content = null;
                    }
                }
            }

            shell.Pages.Clear();

            shell.PageMetaData.Clear();

            // The new container replaces the old registration, so any later resolve of
            // IShellMasterDetailContainer, including a following Restart, gets the fresh instance.
            var _shell = new ShellMasterDetailContainer();

            FreshIOC.Container.Unregister<IShellMasterDetailContainer>();
            FreshIOC.Container.Register<IShellMasterDetailContainer>(_shell);

            // InitShell runs off the UI thread, and only the MainPage assignment is marshalled
            // back. With setBase false the new shell is built and registered but not shown.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                _shell.InitShell(null, null);

                FreshMasterDetailNavigationContainer baseContainer = _shell.GetBaseContainer();

                if (setBase)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Application.Current.MainPage = baseContainer;
                    });
            });
        }

        /// <summary>
        /// Setup our nav stacks depending on start parameters
        /// </summary>
        /// <param name="existingUser"></param>
        private void BuildNavigationStacks(Tuple<bool, bool> existingUser, List<VMMessageAction> notificationAction)
        {
            // Resolved once here and captured by the background task below, so the task uses this
            // instance even if Restart later re-registers the container.
            var shell = FreshIOC.Container.Resolve<IShellMasterDetailContainer>();

            //Check our anonymous user status
            if (existingUser.Item1)
            {
                //check if we have a user
                if (existingUser.Item2)
                {                    
                    //Stack the loader
                    Page loadingPage = FreshPageModelResolver.ResolvePageModel<LoadingPageModel>();

                    // A placeholder stack is shown first because InitShell runs on a background
                    // thread.
                    var loadingStack = new FreshNavigationContainer(loadingPage, "Loading");

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Queued before the background task can queue its own assignment, so the
                        // base container, posted later, replaces the loading page on the main
                        // thread.
                        MainPage = loadingStack;
                    });

                    // The task is not awaited, and the constructor continues while the shell is
                    // still being built.
                    var shellSetup = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        shell.InitShell(null, null);

                        FreshMasterDetailNavigationContainer baseContainer = shell.GetBaseContainer();

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MainPage = baseContainer;
                        });

               
                    });

                }
                else
                {
                    //Stack the login
                    Page loginPage = FreshPageModelResolver.ResolvePageModel<SignInPageModel>();
                    // The login stack is visible immediately while the page model decides whether
                    // to move on.
                    var authPageStack = new FreshNavigationContainer(loginPage, "AuthStackNav");

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MainPage = authPageStack;
                    });

                    // FreshPageModelResolver sets the page's BindingContext to the page model it
                    // created, which is why this reference can be used to drive the sign-in page
                    // model.
                    var signInPageModelRef = loginPage.BindingContext;

                    if (signInPageModelRef is SignInPageModel smr)
                    {

                        //Trigger the completion logic to bring up the app. 
                        //This check if a user has logged in with dependencies.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Runs the post-login completion path for a stored user, with a
                            // LoginResult whose two flags are both true, instead of waiting for
                            // the user to enter credentials.
                            await smr.SuccessfullLoginAsync(false, new LoginResult(true, true), false);
                        });

                    }
                }
            }
            else
            {
                //Stack the login
                Page loginPage = FreshPageModelResolver.ResolvePageModel<SignInPageModel>();
                // Reached when the first startup flag is false, and only the sign-in page is
                // shown.
                var authPageStack = new FreshNavigationContainer(loginPage, "AuthStackNav");

                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage = authPageStack;
                });
            }
        }
        #endregion

        /// <summary>
        /// Resgister and setup any backround services for the app
        /// </summary>
        private void SetupBackroundServices()
        {
            // From here on, connectivity changes trigger broker restarts and syncs through
            // Current_ConnectivityChanged.
            Connectivity.ConnectivityChanged += Current_ConnectivityChanged;
        }

        #region Notifications
        private void ToastClick()
        {
        }
        #endregion

        /// <summary>
        /// Connectivity status sync trigger
        /// </summary>
        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {

            // This block sits outside the try below, so an exception thrown here reaches the event
            // raiser and is not reported to App Center.
            if (Preferences.Get("EnableLocalApi", false))
            {
                var tripped = false;
                var _selectedUser = FreshIOC.Container.Resolve<ISelectedUser>();
                var localapiBanner = _selectedUser.CustomBanners.FirstOrDefault(o => o.Identifier == "UseLocalModalityApi");

                // Without Wi-Fi in the connection profiles, the connection banner is triggered
                // with false. With Wi-Fi, the connection is tested instead.
                if(!e.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                var _excel = new TBExcelModality(false);
                _excel.TriggerConnectionBanner(false);
                }
                else {
                    var excel = new TBExcelModality(false);
                    // The connection test is started without being awaited. Its failures surface
                    // only through the unobserved-exception handler set up in SetupApp.
                    System.Threading.Tasks.Task.Factory.StartNew(async () => await excel.TestConnection());
                }
            }

            // Only synchronous failures are caught here. Exceptions inside the StartNew lambda
            // fault that task and go to the unobserved-exception handler instead.
            try
            {
                // Constrained internet counts as online, so the broker restart and sync below run
                // on limited connections too.
                if (e.NetworkAccess == NetworkAccess.Internet ||
                    e.NetworkAccess == NetworkAccess.ConstrainedInternet)  // Connection to internet is available                
                {
                    var repoProvider = FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();
                    var _cred = FreshIOC.Container.Resolve<ICredentialService>();

                    // Broker restart and sync run in the background so the connectivity event
                    // returns at once.
                    Task.Factory.StartNew(async () =>
                    {
                        //if needed reopen the servie bus
                        if (MessageBrokerImplementation.pull?.IsConnected != true)
                        {
                            // The start runs both when pull is null and when it is disconnected.
                            // The device id has its hyphens removed, so a value such as ab-cd is
                            // passed as abcd.
                            MessageBrokerImplementation.Start(_cred.UserId.ToString(), _cred.DeviceId.Replace("-", ""),
                                          Constants.Config.AppName, Constants.Config.ProjectId, true, Constants.Config.FirebaseServerKey, App.UseWSO2);
                        }

                        // Runs after the broker check, with notifications suppressed and logging
                        // enabled.
                        await App.ResolveSyncManager().ExecuteSync(triggerNotifications: false, log: true);
                    });
                }
                else
                {
                    // Any other access level, including none or local-only, shuts the message
                    // broker down until internet returns.
                    Torretec.Common.PushNotifications.MessageBrokerImplementation.Stop();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #region Push Notifications


        #region Push Notification from the Infrastructure
        #endregion

        #endregion

        #region Ovverides

        #region Push Notifications

        /// <summary>
        /// Check to see if this notification was sent while the app was closed.
        /// We should then start the app and deal with the notification content.
        /// </summary>
        protected override void OnStart()
        {
            // Registers App Center analytics and crash reporting with a key for each platform. The
            // TrackError calls in this class report through this registration.
            AppCenter.Start("android=<android-app-secret>;" +
                  "ios=<ios-app-secret>",
                  typeof(Analytics), typeof(Crashes));

            // The returned task is not awaited, and crash reporting is switched on asynchronously.
            Microsoft.AppCenter.Crashes.Crashes.SetEnabledAsync(true);
            #region Setup Start

            #endregion
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
        #endregion

        #endregion
    }


}
