// Stand-in for the OPPWA checkout screen: the shopper leaves it without paying (cancelled) unless a test has set the outcome of the next checkout.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Com.Oppwa.Mobile.Connect.Checkout.Meta;
using Com.Oppwa.Mobile.Connect.Exception;
using Com.Oppwa.Mobile.Connect.Provider;

namespace Com.Oppwa.Mobile.Connect.Checkout.Dialog
{
    public class CheckoutActivity : Activity
    {
        public const string CHECKOUT_SETTINGS = "com.oppwa.mobile.connect.checkout.dialog.EXTRA_CHECKOUT_SETTINGS";
        public const string CHECKOUT_RESULT_TRANSACTION = "com.oppwa.mobile.connect.checkout.dialog.CHECKOUT_RESULT_TRANSACTION";
        public const string CHECKOUT_RESULT_RESOURCE_PATH = "com.oppwa.mobile.connect.checkout.dialog.CHECKOUT_RESULT_RESOURCE_PATH";
        public const string CHECKOUT_RESULT_ERROR = "com.oppwa.mobile.connect.checkout.dialog.CHECKOUT_RESULT_ERROR";
        public const int RESULT_OK = 100;
        public const int RESULT_CANCELED = 101;
        public const int RESULT_ERROR = 102;

        static (int resultCode, Transaction transaction, string resourcePath, PaymentError error)? next;

        // The checkouts opened so far, last one last.
        public static List<CheckoutSettings> Opened { get; } = new List<CheckoutSettings>();

        // For tests only: the next checkout ends with this result instead of being cancelled.
        public static void SetNextOutcome(int resultCode, Transaction transaction = null, string resourcePath = null, PaymentError error = null) =>
            next = (resultCode, transaction, resourcePath, error);

        protected override void OnResume()
        {
            base.OnResume();
            if (IsFinishing) return;
            lock (Opened) Opened.Add((CheckoutSettings)Intent.GetParcelableExtra(CHECKOUT_SETTINGS));
            var outcome = next ?? (RESULT_CANCELED, null, null, null);
            next = null;
            var data = new Intent();
            if (outcome.transaction != null) data.PutExtra(CHECKOUT_RESULT_TRANSACTION, outcome.transaction);
            if (outcome.resourcePath != null) data.PutExtra(CHECKOUT_RESULT_RESOURCE_PATH, outcome.resourcePath);
            if (outcome.error != null) data.PutExtra(CHECKOUT_RESULT_ERROR, outcome.error);
            SetResult((Result)outcome.resultCode, data);
            Finish();
        }
    }
}
