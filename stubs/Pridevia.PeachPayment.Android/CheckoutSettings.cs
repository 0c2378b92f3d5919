// Stand-in for the OPPWA checkout settings: what a checkout is for, and the intent that opens the checkout screen.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Com.Oppwa.Mobile.Connect.Checkout.Dialog;
using Com.Oppwa.Mobile.Connect.Provider.Connect;

namespace Com.Oppwa.Mobile.Connect.Checkout.Meta
{
    public class CheckoutSettings : Java.Lang.Object, IParcelable
    {
        public CheckoutSettings(string checkoutId, ICollection<string> paymentBrands, ProviderMode providerMode)
        {
            CheckoutId = checkoutId;
            PaymentBrands = new List<string>(paymentBrands);
            ProviderMode = providerMode;
        }

        public string CheckoutId { get; }
        public List<string> PaymentBrands { get; }
        public ProviderMode ProviderMode { get; }
        public bool WebViewEnabledFor3DSecure { get; private set; }
        public string ShopperResultUrl { get; private set; }
        public bool TotalAmountRequired { get; private set; }

        /// <summary>
        /// These setters only store their value; the stub CheckoutActivity just records the
        /// settings and returns the preset outcome, so none of them changes a checkout.
        /// </summary>
        public CheckoutSettings SetWebViewEnabledFor3DSecure(bool enabled)
        {
            WebViewEnabledFor3DSecure = enabled;
            return this;
        }

        public CheckoutSettings SetShopperResultUrl(string url)
        {
            ShopperResultUrl = url;
            return this;
        }

        public CheckoutSettings SetTotalAmountRequired(bool required)
        {
            TotalAmountRequired = required;
            return this;
        }

        public Intent CreateCheckoutActivityIntent(Context context) =>
            new Intent(context, typeof(CheckoutActivity)).PutExtra(CheckoutActivity.CHECKOUT_SETTINGS, this);
    }
}
