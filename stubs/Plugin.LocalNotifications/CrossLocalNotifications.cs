// Stands in for Xam.Plugins.Notifier: a shown notification is kept in LocalNotificationsImplementation.Shown (by id) for the host screen, until cancelled.
using System.Collections.Generic;
using Plugin.LocalNotifications.Abstractions;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id = 0);
        void Cancel(int id);
    }
}

namespace Plugin.LocalNotifications
{
    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new LocalNotificationsImplementation();
    }

    public class LocalNotificationsImplementation : ILocalNotifications
    {
        public static int NotificationIconId { get; set; }

        // The notifications on show, by id; showing an id again replaces it, as Android does.
        public static Dictionary<int, (string Title, string Body)> Shown { get; } = new Dictionary<int, (string Title, string Body)>();

        public void Show(string title, string body, int id = 0)
        {
            lock (Shown) Shown[id] = (title, body);
        }

        public void Cancel(int id)
        {
            lock (Shown) Shown.Remove(id);
        }
    }
}
