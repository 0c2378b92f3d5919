// Joins the launcher's screen to the stand-ins that draw above the pages: the popup stack and the dialog library's open dialogs, toasts and loading.
using System.Linq;
using Acr.UserDialogs;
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
            Host.Answerers.Add(answer => UserDialogs.Open.FirstOrDefault()?.Answer(answer) ?? false);
        }
    }
}
