// Stands in for Plugin.FirebasePushNotification: the device token is the one the host sets on FirebasePushNotificationManager.Token, and pushes arrive through the manager's Notification* methods that the host or broker calls, a tap through the intent handed to ProcessIntent.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data) { Data = data; }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationErrorEventArgs : EventArgs
    {
        public FirebasePushNotificationErrorEventArgs(string message) { Message = message; }

        public string Message { get; }
    }

    // The app's own handler is told of each push alongside the events.
    public interface IPushNotificationHandler
    {
        void OnReceived(IDictionary<string, object> parameters);
        void OnOpened(IDictionary<string, object> parameters);
        void OnError(string error);
    }

    public class NotificationUserCategory
    {
    }

    public interface IFirebasePushNotification
    {
        string Token { get; }
        IPushNotificationHandler NotificationHandler { get; set; }
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;
        event EventHandler<FirebasePushNotificationErrorEventArgs> OnNotificationError;
        void RegisterForPushNotifications();
        void UnregisterForPushNotifications();
        void Unsubscribe(string[] topics);
        void UnsubscribeAll();
        void RemoveNotification(string tag, int id);
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.Instance;
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static readonly FirebasePushNotificationManager Instance = new FirebasePushNotificationManager();

        static string _token;
        // Registration is on from the start, as with Firebase's automatic start-up.
        bool _registered = true;

        public static int IconResource { get; set; }
        public static string DefaultNotificationChannelId { get; set; }
        public static string DefaultNotificationChannelName { get; set; }

        // The token the push service gave this device; set by the host. A new one is announced while registered.
        public static string Token
        {
            get => _token;
            set
            {
                var changed = _token != value;
                _token = value;
                if (changed && value != null && Instance._registered)
                    Instance.OnTokenRefresh?.Invoke(Instance, new FirebasePushNotificationTokenEventArgs(value));
            }
        }

        public static void Initialize(object context, IPushNotificationHandler pushNotificationHandler, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            Instance.NotificationHandler = pushNotificationHandler;
            if (autoRegistration) Instance.RegisterForPushNotifications();
        }

        public static void Initialize(object context, NotificationUserCategory[] notificationCategories, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            if (autoRegistration) Instance.RegisterForPushNotifications();
        }

        // The intent of a tapped notification carries the push's data as extras: the tap is reported as opened with them.
        public static void ProcessIntent(object activity, object intent, bool enableDelayedResponse = true)
        {
            var extras = (intent as Android.Content.Intent)?.Extras;
            if (extras == null) return;
            var data = new Dictionary<string, object>();
            foreach (var key in extras.KeySet()) data[key] = extras.GetString(key);
            NotificationOpened(data);
        }

        // A push came in for this device (dropped while unregistered).
        public static void NotificationReceived(IDictionary<string, object> data)
        {
            if (!Instance._registered) return;
            Instance.NotificationHandler?.OnReceived(data);
            Instance.OnNotificationReceived?.Invoke(Instance, new FirebasePushNotificationDataEventArgs(data));
        }

        // The user tapped a push's notification.
        public static void NotificationOpened(IDictionary<string, object> data)
        {
            Instance.NotificationHandler?.OnOpened(data);
            Instance.OnNotificationOpened?.Invoke(Instance, new FirebasePushNotificationResponseEventArgs(data));
        }

        // The user dismissed a push's notification.
        public static void NotificationDeleted(IDictionary<string, object> data) =>
            Instance.OnNotificationDeleted?.Invoke(Instance, new FirebasePushNotificationDataEventArgs(data));

        // The push service reported an error.
        public static void NotificationError(string message)
        {
            Instance.NotificationHandler?.OnError(message);
            Instance.OnNotificationError?.Invoke(Instance, new FirebasePushNotificationErrorEventArgs(message));
        }

        string IFirebasePushNotification.Token => _registered ? _token : null;

        public IPushNotificationHandler NotificationHandler { get; set; }

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;
        public event EventHandler<FirebasePushNotificationErrorEventArgs> OnNotificationError;

        public void RegisterForPushNotifications()
        {
            _registered = true;
            if (_token != null) OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(_token));
        }

        public void UnregisterForPushNotifications() => _registered = false;

        // No topic is ever subscribed by the app, so there is none to leave.
        public void Unsubscribe(string[] topics) { }

        public void UnsubscribeAll() { }

        // Notifications are not drawn here, so there is none to take away.
        public void RemoveNotification(string tag, int id) { }
    }
}
