using System;

namespace Torretec.Interfaces
{
    /// <summary>
    /// The card checkout of the payment provider.
    /// </summary>
    public interface IPeachPayment
    {
        event EventHandler<IPeachPaymentTransaction> OnResult;
        event EventHandler<IPeachPaymentError> OnError;
        void ProcessCheckout(string checkoutId);
        void OnActivityResult(int requestCode, int resultCode, object intent);
        void OnNewIntent(object intent);
    }

    /// <summary>
    /// A finished checkout; ResourcePath is where the server reads its outcome.
    /// </summary>
    public interface IPeachPaymentTransaction
    {
        bool IsAsync { get; set; }
        string ResourcePath { get; set; }
    }

    /// <summary>
    /// A failed checkout.
    /// </summary>
    public interface IPeachPaymentError
    {
        string ErrorDescription { get; set; }
    }
}
