// Stand-in for the AndroidX support types the app's Android head calls.
using Android.App;
using Android.Content;

namespace AndroidX.AppCompat.App
{
    public static class AppCompatDelegate
    {
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();
            public Builder(Context context, string channelId) { }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetOngoing(bool ongoing) { notification.Ongoing = ongoing; return this; }
            public Notification Build() => notification;
        }
    }
}

namespace AndroidX.Core.Content
{
    // The app's Android head imports this namespace and uses nothing from it.
    static class NamespaceMarker { }
}
