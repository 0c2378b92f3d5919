/*
 * Wires Firebase push notifications into an Android app at two levels. The application-level class
 * keeps the app and its lifecycle-callback object. Its OnCreate registers those callbacks, builds
 * a CustomPushNotificationHandler carrying the background-init delegate and project id,
 * initializes the Firebase plugin and attaches console logging, and OnTerminate unregisters the
 * same callbacks. Its OnActivity methods point the current-activity plugin at the latest created,
 * started or resumed activity. The activity-level class starts the message broker on resume when
 * asked to connect and stops it on pause or destroy.
 */
using System;
using Plugin.FirebasePushNotification;

namespace Torretec.Common.PushNotifications.Android
{
    public class TorretecPushMainApplicationServices
    {
        public Func<object> OnBackgrounInit;
        bool _isDebug;
        global::Android.App.Application _app;
        global::Android.App.Application.IActivityLifecycleCallbacks _appLife;
        int ProjectId;

        /// <summary>
        /// The delegate and project id are only stored here and reach the handler when OnCreate
        /// runs, so reassigning OnBackgrounInit after OnCreate does not change the handler already
        /// built.
        /// </summary>
        public TorretecPushMainApplicationServices(global::Android.App.Application application,
            global::Android.App.Application.IActivityLifecycleCallbacks applicationActivityLifecycleCallbacks,
            bool isDebug = false, Func<object> onBackgrounInit = null, int projectid = 0)
        {
            _app = application;
            _appLife = applicationActivityLifecycleCallbacks;
            _isDebug = isDebug;
            OnBackgrounInit = onBackgrounInit;
            ProjectId = projectid;
        }

        public void OnCreate(NotificationUserCategory[] notificationUserCategories = null)
        {
            _app.RegisterActivityLifecycleCallbacks(_appLife);

            var pushNotiHandler = new CustomPushNotificationHandler();
            pushNotiHandler.onBackgroundInit = OnBackgrounInit;
            pushNotiHandler.ProjectId = ProjectId;

            // Notification channels exist from API level 26 (Android 8.0) on, so older versions
            // leave the default channel id and name unset.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 26)
            {
                FirebasePushNotificationManager.DefaultNotificationChannelId = "DefaultChannel";
                FirebasePushNotificationManager.DefaultNotificationChannelName = "General";
            }

            // Without categories the handler is passed to Initialize; the category call passes no
            // handler, so it is set on the plugin instance first.
            if (notificationUserCategories == null)
                FirebasePushNotificationManager.Initialize(_app, pushNotiHandler, _isDebug, true, true);
            else
            {
                CrossFirebasePushNotification.Current.NotificationHandler = pushNotiHandler;
                FirebasePushNotificationManager.Initialize(_app, notificationUserCategories, _isDebug, true, true);
            }

            // Each OnCreate call subscribes these three logging handlers again, so calling it
            // twice logs every event twice.
            CrossFirebasePushNotification.Current.OnNotificationError += delegate (object s, FirebasePushNotificationErrorEventArgs p)
            {
                System.Console.WriteLine($"========================================Torretec.Common.PushNotifications.Android -> Notification Error: {s}{p}");
            };

            CrossFirebasePushNotification.Current.OnTokenRefresh += delegate (object s, FirebasePushNotificationTokenEventArgs p)
            {
                System.Console.WriteLine($"========================================Torretec.Common.PushNotifications.Android -> Token Refresh: {s}{p}");
            };

            CrossFirebasePushNotification.Current.OnNotificationReceived += delegate (object s, FirebasePushNotificationDataEventArgs p)
            {
                System.Console.WriteLine($"========================================Torretec.Common.PushNotifications.Android -> Notification received: {s}{p}");
            };
        }

        /// <summary>
        /// Unregisters the same callbacks object that OnCreate registered.
        /// </summary>
        public void OnTerminate()
        {
            _app.UnregisterActivityLifecycleCallbacks(_appLife);
        }

        public void OnActivityCreated(global::Android.App.Activity activity, global::Android.OS.Bundle savedInstanceState)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityResumed(global::Android.App.Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStarted(global::Android.App.Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }
    }

    public class TorretecPushNotificationMainActivityService
    {
        /// <summary>
        /// Nothing happens when connect is false; otherwise the broker starts with the given user,
        /// device, app, project, optional server key and WSO2 flag.
        /// </summary>
        public void OnResume(bool connect, string username, string deviceId, string appName, int projectId, string firebaseServerKey="", bool useWSO2 = true)
        {
            if (connect)
            {
                MessageBrokerImplementation.Start(username, deviceId, appName, projectId, false, firebaseServerKey, useWSO2);
            }
        }

        public void OnCreate()
        {

        }

        public void UnregisterManagers()
        {
            MessageBrokerImplementation.Stop();
        }

        /// <summary>
        /// Pause and destroy both stop the broker, so the next OnResume with connect set starts it
        /// again.
        /// </summary>
        public void OnPause()
        {
            UnregisterManagers();
        }

        public void OnDestroy()
        {
            UnregisterManagers();
        }
    }
}
