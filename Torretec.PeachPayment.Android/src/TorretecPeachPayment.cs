/*
 * Opens the payment SDK's checkout screen on Android and turns what it returns into the shared
 * OnResult and OnError events. The caller builds an instance with an Activity context, shopper
 * result URL, payment brands and mode, then calls ProcessCheckout with a checkout id. The host
 * Activity must pass its OnActivityResult and OnNewIntent calls on to this class, because only
 * these methods read the returned intents and raise the events. Each event is raised with a null
 * sender.
 */
using System;
using Android.App;
using Android.Content;
using Torretec.Interfaces;
using Com.Oppwa.Mobile.Connect.Checkout.Meta;
using System.Collections.Generic;
using Com.Oppwa.Mobile.Connect.Provider.Connect;
using Com.Oppwa.Mobile.Connect.Provider;
using Com.Oppwa.Mobile.Connect.Core;
using Com.Oppwa.Mobile.Connect.Exception;
using Torretec.Common.Models;

namespace Torretec.PeachPayment.Android
{

    public class TorretecPeachPayment : IPeachPayment
    {
        /// <summary>
        /// Intent extra keys that carry settings into the checkout screen and results back out;
        /// only the transaction, resource path and error keys are read here.
        /// </summary>
        private const string CHECKOUT_SETTINGS = "com.oppwa.mobile.connect.checkout.dialog.EXTRA_CHECKOUT_SETTINGS";
        private const string CHECKOUT_RECEIVER = "com.oppwa.mobile.connect.checkout.dialog.EXTRA_CHECKOUT_RECEIVER";
        private const string CHECKOUT_PAYMENT_BUTTON_METHOD = "com.oppwa.mobile.connect.checkout.dialog.EXTRA_CHECKOUT_PAYMENT_BUTTON_METHOD";
        private const string CHECKOUT_RESULT_SETTINGS = "com.oppwa.mobile.connect.checkout.dialog.CHECKOUT_RESULT_SETTINGS";
        private const string CHECKOUT_RESULT_TRANSACTION = "com.oppwa.mobile.connect.checkout.dialog.CHECKOUT_RESULT_TRANSACTION";
        private const string CHECKOUT_RESULT_RESOURCE_PATH = "com.oppwa.mobile.connect.checkout.dialog.CHECKOUT_RESULT_RESOURCE_PATH";
        private const string CHECKOUT_RESULT_ERROR = "com.oppwa.mobile.connect.checkout.dialog.CHECKOUT_RESULT_ERROR";

        private Context _context;
        private string _resultUrl;
        private bool _liveMode;
        private List<string> _paymentBrands = new List<string>();

        /// <summary>
        /// Request code passed to StartActivityForResult; OnActivityResult checks CHECKOUT_ACTIVITY
        /// instead, so both must hold the same value (242 by default) or every result is ignored.
        /// </summary>
        private int REQUEST_CODE_CHECKOUT = 242;

        public event EventHandler<IPeachPaymentTransaction> OnResult;

        public event EventHandler<IPeachPaymentError> OnError;

        /// <summary>
        /// The switch in OnActivityResult matches the literals 100 and 101, not RESULT_OK and
        /// RESULT_CANCELED, so changing these properties does not change which branch runs.
        /// </summary>
        public int CHECKOUT_ACTIVITY { get; set; } = 242;
        public int RESULT_OK { get; set; } = 100;
        public int RESULT_CANCELED { get; set; } = 101;
        public int RESULT_ERROR { get; set; } = 102;

        public TorretecPeachPayment(Context context, string shopperResultUrl, List<string> paymentBrands, bool? liveMode = false)
        {
            _context = context;
            _resultUrl = shopperResultUrl;
            // A null liveMode selects test mode.
            _liveMode = liveMode ?? false;
            _paymentBrands = paymentBrands;
        }

        public void ProcessCheckout(string checkoutId)
        {
            // The constructor's flag picks the live or test provider; 3-D Secure then runs in a
            // web view and the shopper result URL is set.
            var settings = new CheckoutSettings(checkoutId, _paymentBrands, _liveMode ? ProviderMode.Live : ProviderMode.Test);
            settings.SetWebViewEnabledFor3DSecure(true);
            settings.SetShopperResultUrl(_resultUrl);
            settings.SetTotalAmountRequired(true);
            
            Intent intent = settings.CreateCheckoutActivityIntent(_context);
            (_context as Activity).StartActivityForResult(intent, REQUEST_CODE_CHECKOUT);
        }

        public void OnActivityResult(int requestCode, int resultCode, object intent)
        {
            // Results from other activities started by the host are ignored.
            if (requestCode != CHECKOUT_ACTIVITY)
            {
                return;
            }

            Intent data = intent as Intent;
            
            // A null or non-Intent argument raises no event, not even for a cancel.
            if (data != null)
            {

                switch (resultCode)
                {
                    case 100:

                        Transaction transaction = (Transaction)data.GetParcelableExtra(CHECKOUT_RESULT_TRANSACTION);

                        // Only a Sync transaction raises OnResult here, so IsAsync is always false
                        // when it is sent; any other type raises nothing.
                        if (transaction.TransactionType == TransactionType.Sync)
                        {

                            OnResult?.Invoke(null, new PeachPaymentTransaction()
                            {
                                IsAsync = transaction.TransactionType == TransactionType.Async,
                                ResourcePath = data.GetStringExtra(CHECKOUT_RESULT_RESOURCE_PATH)

                            });
                        }

                        break;
                    case 101:


                        // A cancel is reported as OnResult with a null transaction, so handlers
                        // must check for null.
                        OnResult?.Invoke(null, null);

                        break;
                    default:

                        // Every code other than 100 and 101, such as 102, is treated as an error
                        // and reads a PaymentError extra.
                        PaymentError error = (PaymentError)data.GetParcelableExtra(CHECKOUT_RESULT_ERROR);

                        OnError?.Invoke(null, new PeachPaymentError() { ErrorDescription = error.ErrorMessage });

                        break;
                }
            }

        }

        public void OnNewIntent(object intent)
        {
            Intent data = intent as Intent;

            if (data != null)
            {
                string id = data.GetStringExtra("id");
                // The resource path is reported as a finished, non-async transaction; if the extra
                // is missing, ResourcePath is null.
                string resourcePath = data.GetStringExtra("resourcePath");

                OnResult?.Invoke(null, new PeachPaymentTransaction()
                {
                    IsAsync = false,
                    ResourcePath = resourcePath

                });
            }
        }
    }
}
