// Stands in for Plugin.LocalNotification: the Android head only imports its namespace.
namespace Plugin.LocalNotification
{
    static class NotificationCenter
    {
    }
}
