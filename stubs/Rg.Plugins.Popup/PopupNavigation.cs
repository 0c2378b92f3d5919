// Stand-in for Rg.Plugins.Popup's PopupNavigation: the stack of open popups, each raised Appearing/Disappearing as it opens/closes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        internal static readonly PopupStackNavigation Stack = new PopupStackNavigation();

        public static IPopupNavigation Instance => Stack;
    }

    internal class PopupStackNavigation : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToList(); }
        }

        /// <summary>
        /// The animate flag is ignored and nothing is animated, unlike the library, which plays the
        /// page's Animation when animate and IsAnimationEnabled are both true.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
            {
                if (_stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                _stack.Add(page);
            }
            page.Parent = Application.Current;
            ((IPageController)page).SendAppearing();
            page.SendAppearingAnimationBegin();
            // The end of the appearing animation runs on its own; the popup is open already.
            page.SendAppearingAnimationEndAsync().ContinueWith(t => { }, TaskContinuationOptions.OnlyOnFaulted);
            return Task.CompletedTask;
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in PopupStack.Reverse()) await RemovePageAsync(page, animate);
        }

        internal Task RemovePageAsync(PopupPage page, bool animate)
        {
            lock (_stack)
                if (!_stack.Remove(page)) return Task.CompletedTask;
            ((IPageController)page).SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
