// Stand-in for the Android platform types (Android.App, Android.Content, Android.OS, Android.Views, Android.Util, Android.Widget, Android.Renderscripts) that the app's Android head calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content
{
    [Flags]
    public enum Bind { AutoCreate = 1 }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type type) { ClassName = type.FullName; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }
        public Type Component { get; }
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            (Extras ??= new Bundle()).PutParcelable(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras?.GetString(name);
        public IParcelable GetParcelableExtra(string name) => Extras?.GetParcelable(name);
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        static readonly Dictionary<Type, Android.App.Service> running = new Dictionary<Type, Android.App.Service>();
        static readonly Dictionary<IServiceConnection, Type> bound = new Dictionary<IServiceConnection, Type>();
        static readonly Android.App.NotificationManager notificationManager = new Android.App.NotificationManager();
        static int startId;

        public virtual Context ApplicationContext => Android.App.Application.Context;

        /// <summary>
        /// Every name other than the notification service gives null, where Android returns the
        /// matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == NotificationService ? notificationManager : null;

        // Android creates a service once, then hands each start to OnStartCommand on the main thread.
        public ComponentName StartService(Intent service)
        {
            MainLoop.Post(() => Started(service).OnStartCommand(service, 0, ++startId));
            return new ComponentName(service.Component);
        }

        public ComponentName StartForegroundService(Intent service) => StartService(service);

        public bool StopService(Intent name)
        {
            lock (running)
            {
                // The service is destroyed even while connections are still bound to it; Android
                // keeps a bound service alive until its last client unbinds.
                if (!running.TryGetValue(name.Component, out var service)) return false;
                running.Remove(name.Component);
                MainLoop.Post(service.OnDestroy);
                return true;
            }
        }

        // Binding is asynchronous on Android: the connection hears of the binder later, on the main thread.
        public bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            lock (bound) bound[conn] = service.Component;
            // OnBind runs on every bind, and the flags are ignored, so the service is created
            // without AutoCreate. Android calls onBind once per intent, reuses the binder, and
            // creates the service only with BIND_AUTO_CREATE.
            MainLoop.Post(() =>
            {
                var binder = Started(service).OnBind(service);
                conn.OnServiceConnected(new ComponentName(service.Component), binder);
            });
            return true;
        }

        public void UnbindService(IServiceConnection conn)
        {
            Type type;
            lock (bound)
            {
                if (!bound.TryGetValue(conn, out type)) throw new ArgumentException("Service not registered");
                bound.Remove(conn);
            }
            Android.App.Service service;
            lock (running) running.TryGetValue(type, out service);
            // OnUnbind is called at once for each connection, and the service is never destroyed
            // here. Android calls onUnbind only after the last client unbinds, and destroys a
            // service that was bound but not started.
            service?.OnUnbind(new Intent(this, type));
        }

        static Android.App.Service Started(Intent intent)
        {
            Android.App.Service service;
            bool created = false;
            lock (running)
            {
                if (!running.TryGetValue(intent.Component, out service))
                {
                    service = (Android.App.Service)Activator.CreateInstance(intent.Component);
                    running[intent.Component] = service;
                    created = true;
                }
            }
            if (created) service.OnCreate();
            return service;
        }

        internal static void Stopped(Android.App.Service service)
        {
            lock (running)
            {
                var type = service.GetType();
                if (running.TryGetValue(type, out var current) && current == service) running.Remove(type);
            }
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, P = 28, Q = 29, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports R (30), whatever the machine; on Android this is the device's actual
            /// API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        readonly Dictionary<string, IParcelable> parcelables = new Dictionary<string, IParcelable>();
        public ICollection<string> KeySet() => values.Keys.Concat(parcelables.Keys).ToList();
        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;
        public void PutString(string key, string value) => values[key] = value;
        public IParcelable GetParcelable(string key) => parcelables.TryGetValue(key, out var value) ? value : null;
        public void PutParcelable(string key, IParcelable value) => parcelables[key] = value;
    }

    public interface IParcelable { }

    public interface IBinder { }

    public class Binder : Java.Lang.Object, IBinder { }

    public static class Environment
    {
        public static string DirectoryMusic = "Music";

        // The app's data folder on this machine: DORVELOR_DATA, else a folder of the user's local data.
        internal static string AppData => System.Environment.GetEnvironmentVariable("DORVELOR_DATA")
            ?? System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "DorveLor");

        // The device's shared storage is a folder beside the app's data on this machine.
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = System.IO.Path.Combine(AppData, "external", type);
            // Creates the folder, which Android's GetExternalStoragePublicDirectory does not do.
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}

namespace Android.Views
{
    public enum WindowFeatures { ActionBar = 8 }

    public class Window : Java.Lang.Object
    {
        public List<WindowFeatures> Features { get; } = new List<WindowFeatures>();
        public bool RequestFeature(WindowFeatures featureId)
        {
            // Every request is accepted, repeats included; Android's requestFeature throws once
            // the window's content is set.
            Features.Add(featureId);
            return true;
        }
    }
}

namespace Android.Widget
{
    // The app's Android head imports this namespace and uses nothing from it.
    static class NamespaceMarker { }
}

namespace Android.Renderscripts
{
    // The app's Android head imports this namespace and uses nothing from it.
    static class NamespaceMarker { }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine($"D/{tag}: {msg}");
            // Always returns 0, where Android's Log.d returns the number of bytes written.
            return 0;
        }
    }
}
