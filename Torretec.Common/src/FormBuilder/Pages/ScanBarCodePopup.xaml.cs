/*
 * Hosts a ZXing barcode scanner in a popup page and reports a single outcome through
 * OnScanCompleted. A scan result raises the event with the decoded text, and the close button
 * raises it with null. Both paths stop the scanner and then pop every popup on the navigation
 * stack. The scanner starts on each appearance and stops on disappearance.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using ZXing;

namespace Torretec.Common.FormBuilder.Pages
{
    public partial class ScanBarCodePopup : PopupPage
    {
        /// <summary>
        /// Subscribers get the decoded text, or null when the user closes the popup without
        /// scanning.
        /// </summary>
        public event EventHandler<string> OnScanCompleted;

        /// <summary>
        /// Set by the first handled result so that later results already queued on the main thread
        /// are ignored; OnAppearing clears it.
        /// </summary>
        private bool _scanHandled;

        public ScanBarCodePopup()
        {
            InitializeComponent();
            scanView.Options.AutoRotate = true;
            zxingOVerlay.ShowFlashButton = false;
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Stop();
                this.OnScanCompleted?.Invoke(this, null);
                // PopAllAsync runs only when the popup stack is not empty, and any exception it
                // throws is caught and dropped.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
                {
                    try
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                    }
                    catch
                    {
                    }
                }
            });
        }

        private async void Stop()
        {
            // Clearing both flags stops scanning and analysis of frames.
            scanView.IsScanning = false;
            scanView.IsAnalyzing = false;
        }

        private void scanView_OnScanResult(Result result)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (_scanHandled)
                    return;
                _scanHandled = true;

                this.OnScanCompleted?.Invoke(this, result.Text);
                Stop();
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
                {
                    try
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                    }
                    catch
                    {
                    }
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                _scanHandled = false;
                scanView.IsScanning=true;
                scanView.IsAnalyzing=true;
            });
            // Lifts the close button above the bottom safe-area inset and makes the box view cover
            // that inset plus the button's corner radius; for example, an inset of 34 and a radius
            // of 20 give a height of 54.
            if (Device.RuntimePlatform == "iOS")
            {
                var SafeAreaInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
                this.iosBoxview.HeightRequest = SafeAreaInsets.Bottom + this.closeBtn.CornerRadius;
                this.closeBtn.Margin = new Thickness(0, 0, 0, SafeAreaInsets.Bottom);
            }
        }

        protected override void OnDisappearing()
        {
            // Stop is queued on the main thread, so it may run after base.OnDisappearing has
            // returned.
            Device.BeginInvokeOnMainThread(async () =>
            {
                Stop();
            });
            base.OnDisappearing();
        }
    }
}
