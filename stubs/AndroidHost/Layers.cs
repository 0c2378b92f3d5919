// Joins the launcher's screen to the stand-ins that draw above the pages: the popup stack, the dialog library's open dialogs, toasts and loading, and the notifications on show.
using System.Linq;
using Acr.UserDialogs;
using Plugin.LocalNotifications;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AndroidHost
{
    public static class Layers
    {
        public static void Join()
        {
            Screen.Overlays.Add(() => PopupNavigation.Instance.PopupStack.Reverse().Cast<Element>().Take(1));
            Screen.Layers.Add(() => UserDialogs.Open.Select(d => new Screen.Item
            {
                Kind = "dialog",
                Text = $"{d.Title}: {d.Message}{(d.Text != null ? " [" + d.Text + "]" : "")} ({string.Join(" / ", d.Choices)})"
            }));
            Screen.Layers.Add(() => UserDialogs.Toasts.Skip(System.Math.Max(0, UserDialogs.Toasts.Count - 1)).Select(t => new Screen.Item { Kind = "toast", Text = t }));
            Screen.Layers.Add(() => UserDialogs.IsLoading ? new[] { new Screen.Item { Kind = "loading", Text = UserDialogs.LoadingTitle } } : new Screen.Item[0]);
            Screen.Layers.Add(() =>
            {
                lock (LocalNotificationsImplementation.Shown) return LocalNotificationsImplementation.Shown.Values.Select(n => new Screen.Item { Kind = "notification", Text = $"{n.Title}: {n.Body}" }).ToList();
            });
            Host.Answerers.Add(answer => UserDialogs.Open.FirstOrDefault()?.Answer(answer) ?? false);
        }
    }
}
