// Stand-in for Rg.Plugins.Popup's platform entry (Popup.Init, Popup.SendBackPressed): back closes the top popup first.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        // Nothing of the activity is needed: popups live in PopupNavigation's stack on this machine.
        public static void Init(object activity)
        {
        }

        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed()) PopupNavigation.Stack.RemovePageAsync(top, true);
            return true;
        }
    }
}
