// Stand-in for Android.App: activities, the application, services, notifications, and the thread that drives their lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }
    public enum StartCommandResult { Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string DataScheme { get; set; }
        public string[] Categories { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public bool Ongoing { get; set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public List<NotificationChannel> Channels { get; } = new List<NotificationChannel>();
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // An existing channel with the same id is kept as it was, so creating it again with a
            // new name does not rename it in this stub, unlike Android, which updates the name of
            // an existing channel.
            if (Channels.All(c => c.Id != channel.Id)) Channels.Add(channel);
        }
    }

    public class Application : Context
    {
        public static Context Context { get; private set; }
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr javaReference, JniHandleOwnership transfer) { Context = this; }

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Remove(callback);
        internal void Dispatch(Action<IActivityLifecycleCallbacks> call) => callbacks.ToList().ForEach(call);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public int ThemeResId { get; private set; }
        public bool IsFinishing { get; private set; }

        public void SetTheme(int resid) => ThemeResId = resid;

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityThread.StartForResult(this, intent, requestCode);

        internal (Activity caller, int requestCode, Result resultCode, Intent data) ResultTo;

        public void SetResult(Result resultCode, Intent data)
        {
            ResultTo.resultCode = resultCode;
            ResultTo.data = data;
        }

        public void Finish()
        {
            IsFinishing = true;
            // Only an activity started for a result leaves the screen here. Any other activity
            // just gets IsFinishing set and is never paused, stopped or destroyed, unlike Android,
            // which takes down every finished activity.
            if (ResultTo.caller != null) ActivityThread.Finished(this);
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        // With nothing left to go back to, the activity finishes.
        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
    }

    public abstract class Service : Context
    {
        public Notification ForegroundNotification { get; private set; }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnCreate() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnDestroy() { }

        public void StartForeground(int id, Notification notification) => ForegroundNotification = notification;
        public void StopForeground(bool removeNotification)
        {
            if (removeNotification) ForegroundNotification = null;
        }

        public void StopSelf()
        {
            Stopped(this);
            MainLoop.Post(OnDestroy);
        }
    }

    // What Android's activity thread does for this app: create the application, launch the activity and move it through its lifecycle on the main thread.
    public static class ActivityThread
    {
        public static Application Application { get; private set; }
        public static Activity Current { get; private set; }

        public static Application StartApplication(Type type)
        {
            // Android runs the app with its own files folder as HOME; the app keeps its database in the documents folder there.
            var data = Android.OS.Environment.AppData;
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(data, "Documents"));
            System.Environment.SetEnvironmentVariable("DORVELOR_DATA", data);
            System.Environment.SetEnvironmentVariable("HOME", data);
            Application = (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Application.OnCreate();
            return Application;
        }

        public static Activity Launch(Type type, Intent intent, Bundle savedInstanceState = null) => Launch(type, intent, savedInstanceState, null, 0);

        static Activity Launch(Type type, Intent intent, Bundle savedInstanceState, Activity caller, int requestCode)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.ResultTo = (caller, requestCode, Result.Canceled, null);
            Current = activity;
            activity.OnCreate(savedInstanceState);
            Application?.Dispatch(c => c.OnActivityCreated(activity, savedInstanceState));
            Start(activity);
            Resume(activity);
            return activity;
        }

        public static void Start(Activity activity)
        {
            activity.OnStart();
            Application?.Dispatch(c => c.OnActivityStarted(activity));
        }

        public static void Resume(Activity activity)
        {
            activity.OnResume();
            Application?.Dispatch(c => c.OnActivityResumed(activity));
        }

        public static void Pause(Activity activity)
        {
            activity.OnPause();
            Application?.Dispatch(c => c.OnActivityPaused(activity));
        }

        public static void Stop(Activity activity)
        {
            activity.OnStop();
            Application?.Dispatch(c => c.OnActivityStopped(activity));
        }

        public static void Destroy(Activity activity)
        {
            activity.OnDestroy();
            Application?.Dispatch(c => c.OnActivityDestroyed(activity));
        }

        // A single-top activity that is already on top gets a new intent between pause and resume.
        public static void NewIntent(Activity activity, Intent intent)
        {
            Pause(activity);
            activity.Intent = intent;
            activity.OnNewIntent(intent);
            Resume(activity);
        }

        public static void BackPressed(Activity activity) => activity.OnBackPressed();

        public static void DeliverResult(Activity activity, int requestCode, Result resultCode, Intent data)
        {
            activity.OnActivityResult(requestCode, resultCode, data);
            Resume(activity);
        }

        // An activity of this app's assemblies is launched on top of the caller; its result comes back when it finishes.
        internal static void StartForResult(Activity caller, Intent intent, int requestCode)
        {
            Pause(caller);
            if (intent.Component != null && typeof(Activity).IsAssignableFrom(intent.Component))
                MainLoop.Post(() =>
                {
                    Launch(intent.Component, intent, null, caller, requestCode);
                    Stop(caller);
                });
            else
                StartedForResult.Add((caller, intent, requestCode));
        }

        // A finished activity leaves the screen, and the one that started it hears its result and comes back.
        internal static void Finished(Activity activity)
        {
            var result = activity.ResultTo;
            activity.ResultTo = default;
            MainLoop.Post(() =>
            {
                Pause(activity);
                Stop(activity);
                Destroy(activity);
                Current = result.caller;
                Start(result.caller);
                DeliverResult(result.caller, result.requestCode, result.resultCode, result.data);
            });
        }

        // Activities asked for a result that nothing on this machine has answered yet.
        public static List<(Activity caller, Intent intent, int requestCode)> StartedForResult { get; } = new List<(Activity, Intent, int)>();
    }
}
