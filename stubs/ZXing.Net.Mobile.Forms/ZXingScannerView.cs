// Stand-in for ZXing.Net.Mobile.Forms.ZXingScannerView: while scanning, decodes the image file the host names as the camera's picture and raises OnScanResult.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        static string cameraImagePath;
        static event Action CameraImageChanged;

        /// <summary>The image file the camera sees on this machine; setting it shows a new picture to every scanning view.</summary>
        public static string CameraImagePath
        {
            get => cameraImagePath;
            set
            {
                cameraImagePath = value;
                CameraImageChanged?.Invoke();
            }
        }

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).ScanningChanged((bool)n));
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).Analyze());
        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView),
            defaultValueCreator: b => new MobileBarcodeScanningOptions());

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public MobileBarcodeScanningOptions Options { get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty); set => SetValue(OptionsProperty, value); }

        string analyzed;

        void ScanningChanged(bool scanning)
        {
            CameraImageChanged -= NewPicture;
            if (!scanning) return;
            CameraImageChanged += NewPicture;
            NewPicture();
        }

        void NewPicture()
        {
            analyzed = null;
            Analyze();
        }

        void Analyze()
        {
            var path = CameraImagePath;
            // Each picture path is decoded at most once until CameraImagePath is set again or
            // scanning restarts, so one barcode gives one OnScanResult, while the library's view
            // keeps decoding camera frames and can report the same code repeatedly.
            if (!IsScanning || !IsAnalyzing || path == null || path == analyzed || !File.Exists(path)) return;
            analyzed = path;
            var options = Options ?? new MobileBarcodeScanningOptions();
            Task.Run(() =>
            {
                var result = Decode(path, options);
                if (result != null && IsScanning && IsAnalyzing) OnScanResult?.Invoke(result);
            });
        }

        static Result Decode(string path, MobileBarcodeScanningOptions options)
        {
            using (var loaded = SKBitmap.Decode(path))
            {
                if (loaded == null) return null;
                using (var bitmap = loaded.Copy(SKColorType.Bgra8888))
                {
                    var pixels = new byte[bitmap.ByteCount];
                    Marshal.Copy(bitmap.GetPixels(), pixels, 0, pixels.Length);
                    var source = new RGBLuminanceSource(pixels, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                    var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate };
                    // TryHarder is always on in this stub, whereas the library takes it from the
                    // scanning options.
                    reader.Options.TryHarder = true;
                    if (options.PossibleFormats != null && options.PossibleFormats.Count > 0) reader.Options.PossibleFormats = options.PossibleFormats;
                    return reader.Decode(source);
                }
            }
        }
    }
}
