// Stand-in for the OPPWA transaction a finished checkout reports, and its kind (settled at once or after a redirect).
using Android.OS;

namespace Com.Oppwa.Mobile.Connect.Provider
{
    public enum TransactionType { Sync, Async }

    public class Transaction : Java.Lang.Object, IParcelable
    {
        public Transaction(TransactionType transactionType) { TransactionType = transactionType; }

        public TransactionType TransactionType { get; }
    }
}

namespace Com.Oppwa.Mobile.Connect.Provider.Connect
{
    public enum ProviderMode { Test, Live }
}

namespace Com.Oppwa.Mobile.Connect.Core
{
    // The app imports this namespace and uses nothing from it.
    static class NamespaceMarker { }
}
