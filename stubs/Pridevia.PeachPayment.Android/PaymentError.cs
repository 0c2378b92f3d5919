// Stand-in for the OPPWA payment error a failed checkout reports.
using Android.OS;

namespace Com.Oppwa.Mobile.Connect.Exception
{
    public class PaymentError : Java.Lang.Object, IParcelable
    {
        public PaymentError(string errorMessage) { ErrorMessage = errorMessage; }

        public string ErrorMessage { get; set; }
    }
}
