// Stands in for Plugin.FirebasePushNotification.Model: the app imports this namespace and uses nothing from it.
namespace Plugin.FirebasePushNotification.Model
{
    static class NamespaceMarker
    {
    }
}
