using System.Collections.ObjectModel;
using CYVOVAN.Core.Models.Mobile;

namespace DorveLor.Core
{
    /// <summary>
    /// App-wide state shared between pages; one instance for the life of the app.
    /// </summary>
    public class CyvovanGlobals
    {
        public static CyvovanGlobals Current { get; } = new CyvovanGlobals();

        /// <summary>
        /// The user's notification messages, filled by MessagesPageModel.RefreshAsync.
        /// </summary>
        public ObservableCollection<VMNotification> Messages { get; } = new ObservableCollection<VMNotification>();
    }
}
