/*
 * Scroll view whose two text-changed handlers toggle a trailing asterisk on entry labels, dropping
 * it while the entry holds text and restoring it when the text is cleared.
 */
using DalmeRa.CustomControls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.SignIn
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegisterPartial : ScrollView
	{
		public RegisterPartial()
		{
			InitializeComponent();
		}

		void MaterialEntry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// The update is posted to the main thread; null or empty new text restores the
			// asterisk.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				if (!string.IsNullOrEmpty(e.NewTextValue))
				{
					lblMeShipNo.Label = "Policy Number";
				}
				else
				{
					lblMeShipNo.Label = "Policy Number *";
				}
			});
		}

		void MaterialEntry_TextChanged_1(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// Same rule as above, applied to lblIdNo.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				if (!string.IsNullOrEmpty(e.NewTextValue))
				{
					lblIdNo.Label = "ID Number";
				}
				else
				{
					lblIdNo.Label = "ID Number *";
				}
			});
		}
	}
}
