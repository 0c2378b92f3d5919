/*
 * Scans for QR codes with ZXing, reports the outcome through OnScanCompleted, then stops the
 * camera and closes every open popup. OnAppearing starts scanning and resets the one-shot flag.
 * Scanning stops in OnDisappearing, when the close button is pressed and after a result. If the
 * scanned text parses as a Guid, the result also carries it as PatientId. The close button reports
 * a null result instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Converters.TypeConverters;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Repository.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using BarcodeFormat = ZXing.BarcodeFormat;

namespace DorveLor.Core.Views.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQRCodePopup : PopupPage
    {
        /// <summary>
        /// Subscribers get a QRCodeResult after a scan, or null when the close button ends the
        /// popup.
        /// </summary>
        public event EventHandler<QRCodeResult> OnScanCompleted;

        /// <summary>
        /// Set by the first handled scan result so later results, delivered before scanning stops,
        /// are ignored; cleared again in OnAppearing.
        /// </summary>
        private bool _scanHandled;

        public ScanQRCodePopup()
        {
            InitializeComponent();

            // Limits decoding to QR codes only.
            scanView.Options = new MobileBarcodeScanningOptions()
            {
                PossibleFormats = new List<BarcodeFormat>()
                {
                    BarcodeFormat.QR_CODE,
                }
            };

            scanView.Options.AutoRotate = true;
            zxingOVerlay.ShowFlashButton = false;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Stop();
                // A null argument signals that the popup closed without a scan.
                OnScanCompleted?.Invoke(this, null);

                // PopAllAsync removes every popup on the stack, not only this one, and any
                // exception it throws is swallowed.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
                {
                    try
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
                    }
                    catch
                    {
                    }
                }
            });
        }

        private async void Stop()
        {
            scanView.IsScanning = false;
            scanView.IsAnalyzing = false;
        }

        void scanView_OnScanResult(Result result)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Results can keep arriving while the camera still analyzes; this check runs on
                // the main thread, so only the first result gets through.
                if (_scanHandled)
                    return;
                _scanHandled = true;

                var qrResult = new QRCodeResult()
                {
                    Content = result.Text
                };

                // Text that parses as a Guid also sets PatientId; any other text leaves only
                // Content set.
                if (Guid.TryParse(result.Text, out var patientId))
                {
                    qrResult.PatientId = patientId;
                }

                // Subscribers are notified before scanning stops and the popup closes.
                OnScanCompleted?.Invoke(this, qrResult);

                Stop();

                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
                {
                    try
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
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
                scanView.IsScanning = true;
                scanView.IsAnalyzing = true;
            });

            if (Device.RuntimePlatform == Device.iOS)
            {
                Thickness safeInsetsBottom = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
                // For example, a bottom inset of 34 and a corner radius of 20 give a box height of
                // 54.
                iosBoxview.HeightRequest = safeInsetsBottom.Bottom + closeBtn.CornerRadius;
                closeBtn.Margin = new Thickness(0, 0, 0, safeInsetsBottom.Bottom);
            }
        }

        protected override void OnDisappearing()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Stop is queued to the main thread, so it runs after base.OnDisappearing returns.
                Stop();
            });
            base.OnDisappearing();
        }
    }
}
