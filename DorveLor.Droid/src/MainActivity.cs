/*
 * Hosts the Forms app as the Android launcher activity and connects platform plugins, push
 * notifications, background sync and payment callbacks to it. OnCreate reads notification actions
 * from the launch intent, starts the push and background services, initialises Forms and its
 * plugins in a set order, runs BootstrapRunner, loads App and installs push-error and
 * unhandled-exception handlers. Later lifecycle callbacks go to the push and background services,
 * and permission results go to three permission libraries. New intents and activity results reach
 * the payment handler resolved from the container.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using ButtonCircle.FormsPlugin.Droid;
using FFImageLoading.Forms.Platform;
using FFImageLoading.Transformations;
using FreshMvvm;
using Lottie.Forms.Droid;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Distribute;
using Torretec.Common.Droid;
using Torretec.Common.PushNotifications.Android;
using Torretec.Common.Sync.BackgroundService.Android;
using Torretec.Interfaces;
using Plugin.FirebasePushNotification;
using Plugin.LocalNotification;
using Plugin.LocalNotifications;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Services;
using SkiaSharp.Views.Forms;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using static Microsoft.AppCenter.Distribute.UpdateTrack;
using Torretec.Common.Sync;
using Agora.Droid;
using System.Globalization;
using FreshTinyIoC;
using DorveLor.Bootstrap.Constants;

namespace DorveLor.Droid
{
    /// <summary>
    /// SingleTop makes a relaunch of a running instance, such as the payment redirect matched by
    /// the intent filter below, arrive in OnNewIntent instead of creating a second activity.
    /// Handling orientation and screen size changes itself keeps the activity alive across
    /// rotation.
    /// </summary>
    [Activity(Label = "Lynx-Virtual", Icon = "@drawable/ic_launcher", RoundIcon = "@drawable/ic_launcher_round", Theme = "@style/splashscreen", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        DataScheme = "covidprodpeachpayment",
        Categories = new[] {
        Android.Content.Intent.CategoryDefault, 
        Android.Content.Intent.CategoryBrowsable
        })]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        TorretecPushNotificationMainActivityService torretecPushNotificationMainActivityService;
        TorretecMainActivityBackgroundService torretecMainActivityBackgroundService;
        IPeachPayment torretecPeachPayment;
        // Actions carried in the launch intent's "ext" extra; stays null when the extra is absent
        // or its JSON can't be parsed.
        List<VMMessageAction> appOpenNotificationActions;
        // Application context for static access through GetApplicationContext; null until OnCreate
        // has run.
        static Context _context;

        protected override void OnCreate(Bundle bundle)
        {
            if(this.Intent.Extras != null)
            foreach (var key in this.Intent.Extras.KeySet())
            {
                // Every extra is read as a string, but only the "ext" key is used; a failed parse
                // is swallowed so a malformed notification payload can't stop the activity from
                // starting.
                var value = Intent.Extras.GetString(key);
                if (key == "ext")
                {
                    try
                    {
                        appOpenNotificationActions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<VMMessageAction>>(value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }


            Plugin.LocalNotifications.LocalNotificationsImplementation.NotificationIconId= 2131231158;

            #region Notification and Background Service Setup
            torretecPushNotificationMainActivityService = new TorretecPushNotificationMainActivityService();
            torretecPushNotificationMainActivityService.OnCreate();
            torretecMainActivityBackgroundService = new TorretecMainActivityBackgroundService(this);
            torretecMainActivityBackgroundService.OnCreate();
            // Registered so shared code can request sync work through INativeSync; the same
            // instance also receives OnStart and OnStop.
            FreshMvvm.FreshIOC.Container.Register<INativeSync<SyncAction>>(torretecMainActivityBackgroundService);

            #endregion

            //Battery
            Batteries_V2.Init();


            // The tab and toolbar layouts, the window feature and the theme are set before
            // base.OnCreate, which reads them when it builds the window.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            this.Window.RequestFeature(WindowFeatures.ActionBar);

            SetTheme(Resource.Style.splashscreen);


            base.OnCreate(bundle);

            Xamarin.Essentials.Platform.Init(this, bundle);
            // Flags have to be set before Forms.Init, which reads them during initialisation.
            Xamarin.Forms.Forms.SetFlags(new string[] { "FastRenderers_Experimental" });
            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.Forms.Forms.Init(this, bundle);


            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            Xamarin.Forms.FormsMaterial.Init(this, bundle);
            ButtonCircleRenderer.Init();

            // Initialize cached image renderer
            CachedImageRenderer.Init(false);

            // You can customize transformations if CircleTransformation is not convinient:
            new CircleTransformation();

            VideoPages vidPagesVideos = new VideoPages();


            #region Register Interfaces
            FreshIOC.Container.Register<IVideoCallProvider>(vidPagesVideos);
            #endregion


            // Runs before LoadApplication so the payment handler it registers is already in the
            // container while App is constructed.
            BootstrapRunner.Run(this, bundle);
            LoadApplication(new App());
            // Passes the launch intent to the push plugin so a notification that opened the app is
            // handled.
            FirebasePushNotificationManager.ProcessIntent(this, Intent, true);


            // Push errors are reported through IWebApiComms with the serialized event args and the
            // user id; any failure while resolving or sending is swallowed so the handler never
            // throws.
            CrossFirebasePushNotification.Current.OnNotificationError += async (s, e) =>
            {
                try
                {
                    IWebApiComms _apiComms = FreshTinyIoCContainer.Current.Resolve<IWebApiComms>();
                    ICredentialService _cred = FreshTinyIoCContainer.Current.Resolve<ICredentialService>();
                    await _apiComms.SendFailedAPICall(Newtonsoft.Json.JsonConvert.SerializeObject(e),
                        "FirebaseOnNotificationErrorDroid",
                        "FirebaseOnNotificationErrorDroid",
                        "FirebaseOnNotificationErrorDroid",
                        _cred.UserId);
                }
                catch
                {

                }

            };

            // Every branch marks the exception handled, so the runtime does not terminate the
            // process; each exception is then reported to App Center as a tracked error.
            AndroidEnvironment.UnhandledExceptionRaiser += (s, e) =>
            {
                if (e.Exception.GetType() == typeof(SocketException) || e.Exception.GetType() == typeof(ObjectDisposedException))
                {
                    e.Handled = true;
                }
                else if (e.Exception.GetType() == typeof(AggregateException))
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = true;
                }

                // track caught exception with App Center
                Crashes.TrackError(e.Exception,
                new Dictionary<string, string>
                {
                    {"Exception Handled", ""},
                });

            };

            _context = this.ApplicationContext;


            CheckForUpdates();


            PeachPaymentSetup();

        }

        #region Rg.Plugins.Popup Code
        //Need to include this in the back pressed event handler in order for the popup to animate out
        //when the back key is pressed
        public override void OnBackPressed()
        {
            // When no popup is open, the passed base.OnBackPressed runs as the normal back action.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
        #endregion




        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // The same result goes to all three libraries so whichever one asked for the
            // permission receives its answer.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public static Context GetApplicationContext()
        {
            return _context;
        }


        protected override void OnStop()
        {
            // The background service is stopped before the base stop and started after the base
            // start, so its lifetime sits inside the activity's started period.
            torretecMainActivityBackgroundService.OnStop();
            base.OnStop();
        }

        protected override void OnStart()
        {
            base.OnStart();
            torretecMainActivityBackgroundService.OnStart();
        }


        protected override void OnResume()
        {
            // set up the en-US culture
            CultureInfo ci = new CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

            // The credential check and push registration run on a pool thread and are not awaited,
            // so base.OnResume is not delayed; registration happens only when stored credentials
            // exist.
            Task.Factory.StartNew(async () =>
            {

                ICredentialService _cred = FreshTinyIoCContainer.Current.Resolve<ICredentialService>();

                if (await _cred.DoCredentialsExist())
                {
                    // Dashes are stripped from the device id, so "ab-12-cd" is sent as "ab12cd".
                    torretecPushNotificationMainActivityService.OnResume(true, _cred.UserId.ToString(), _cred.DeviceId.Replace("-", ""), Bootstrap.Constants.Constants.Config.AppName,
                             Bootstrap.Constants.Constants.Config.ProjectId,
                             Bootstrap.Constants.Constants.Config.FirebaseServerKey, App.UseWSO2);
                }
            });


            base.OnResume();


        }

        private void CheckForUpdates()
        {
            
        }

        void UnregisterManagers()
        {

        }

        protected override void OnPause()
        {
            base.OnPause();
            UnregisterManagers();
            // The push service is notified after the base pause, and likewise after the base
            // destroy below.
            torretecPushNotificationMainActivityService.OnPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnregisterManagers();
            torretecPushNotificationMainActivityService.OnDestroy();
        }

        #region Peach Payments

        public void PeachPaymentSetup()
        {
        }



        protected override void OnNewIntent(Intent intent)
        {

            base.OnNewIntent(intent);
            // A relaunch from a notification or the payment redirect reaches here; the intent goes
            // to the push plugin and then to the payment handler registered by BootstrapRunner.
            FirebasePushNotificationManager.ProcessIntent(this, intent, true);
            FreshTinyIoCContainer.Current.Resolve<IPeachPayment>().OnNewIntent(intent);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The result code enum is passed as its int value, e.g. Result.Ok becomes -1.
            FreshTinyIoCContainer.Current.Resolve<IPeachPayment>().OnActivityResult(requestCode, (int)resultCode, data);

        }
        #endregion
    }
}
