// Stand-in for Acr.UserDialogs' UserDialogs: the instance the app calls, and what it holds open for the host screen.
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs.Forms;
using Acr.UserDialogs.Infrastructure;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        static readonly List<PendingDialog> _open = new List<PendingDialog>();
        static readonly List<string> _toasts = new List<string>();

        public static IUserDialogs Instance { get; } = new HeldUserDialogs();

        // Open dialogs, oldest first; the host lists them and completes one with PendingDialog.Answer.
        public static IReadOnlyList<PendingDialog> Open
        {
            get { lock (_open) return _open.ToList(); }
        }

        // Every toast shown, oldest first.
        public static IReadOnlyList<string> Toasts
        {
            get { lock (_toasts) return _toasts.ToList(); }
        }

        public static bool IsLoading { get; internal set; }

        public static string LoadingTitle { get; internal set; }

        // Nothing of the activity is needed: dialogs are held here for the host screen.
        public static void Init(object activity)
        {
        }

        internal static void Hold(PendingDialog dialog)
        {
            lock (_open) _open.Add(dialog);
        }

        internal static void Release(PendingDialog dialog)
        {
            lock (_open) _open.Remove(dialog);
        }

        internal static void AddToast(string message)
        {
            lock (_toasts) _toasts.Add(message);
        }
    }
}
