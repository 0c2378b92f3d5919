// Stand-in for Rg.Plugins.Popup's IPopupNavigation and IPopupAnimation contracts.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>
    /// Lacks the library's PopAsync and RemovePageAsync.
    /// </summary>
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAllAsync(bool animate = true);
    }

    public interface IPopupAnimation
    {
    }
}
