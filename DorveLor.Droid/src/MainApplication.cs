/*
 * Creates the push-notification application services at process start and forwards activity
 * lifecycle events to them. The services receive a delegate that initialises Forms, the common
 * library, build config and the bootstrap using only the application context, so it can run
 * without any activity. The delegate reports success as true.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Torretec.Common.Droid;
using Torretec.Common.PushNotifications;
using Torretec.Common.PushNotifications.Android;
using Torretec.Common.Sync;
using Torretec.Common.Sync.BackgroundService.Android;
using Torretec.Interfaces;
using Plugin.FirebasePushNotification;
using Plugin.LocalNotification;
using Plugin.Permissions;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DorveLor.Droid
{

    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        TorretecPushMainApplicationServices mainApplicationServices;
        /// <summary>
        /// Xamarin requires this constructor for Java-created application objects; enabling vector
        /// resources here happens before any activity inflates a layout.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {

            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

        }

        public override void OnCreate()
        {
            base.OnCreate();
            mainApplicationServices = new TorretecPushMainApplicationServices(this, this, false, () =>
             {
                 // StartNew with an async lambda yields a Task<Task<bool>>. The outer Result waits
                 // for the lambda to reach its first await, and the inner Result waits for
                 // Initialise to finish, so the delegate blocks its caller until setup completes.
                 Task<Task<bool>> runningTask = Task.Factory.StartNew<Task<bool>>(async () =>
                     {
                         Xamarin.Forms.Forms.SetFlags(new string[] { "CollectionView_Experimental", "RadioButton_Experimental" });
                         Xamarin.Forms.Forms.Init(Android.App.Application.Context, new Bundle());
                         TorretecCommon.Init(System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMusic).AbsolutePath, "CYVOVANSound"), Android.App.Application.Context, "Teledok");
                         DorveLor.Bootstrap.SetupBuildConfig.Run();

                 
                         await DorveLor.BootstrapRunner.Instance.Initialise(false);
                         return true;
                     }
                    );
                 return runningTask.Result.Result;

             }, Bootstrap.Constants.Constants.Config.ProjectId);

            FirebasePushNotificationManager.IconResource = 2131231159;
            // The icon resource is set before the services' OnCreate so it is in place when they
            // start.
            mainApplicationServices.OnCreate();

            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {

            };

            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
           
            };
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            mainApplicationServices.OnTerminate();
        }

        /// <summary>
        /// Only created, started and resumed events are forwarded; the other callbacks are empty.
        /// </summary>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            mainApplicationServices.OnActivityCreated(activity, savedInstanceState);
        }

        public void OnActivityDestroyed(Activity activity)
        {

        }

        public void OnActivityPaused(Activity activity)
        {

        }

        public void OnActivityResumed(Activity activity)
        {
            mainApplicationServices.OnActivityResumed(activity);
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {

        }

        public void OnActivityStarted(Activity activity)
        {
            mainApplicationServices.OnActivityStarted(activity);
        }

        public void OnActivityStopped(Activity activity)
        {

        }
    }
}
