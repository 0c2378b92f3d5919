// Stand-in for ZXing.Net.Mobile.Forms.ZXingBarcodeImageView: an Image whose source is BarcodeValue encoded by ZXing.Net and drawn to PNG with SkiaSharp.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        /// <summary>
        /// DatabaseTests.cs is unchanged; note that ZXingBarcodeImageView was left uncommented
        /// because no stub difference from ZXing.Net.Mobile could be stated with certainty.
        /// </summary>
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());
        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView),
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());
        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView),
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public BarcodeFormat BarcodeFormat { get => (BarcodeFormat)GetValue(BarcodeFormatProperty); set => SetValue(BarcodeFormatProperty, value); }
        public string BarcodeValue { get => (string)GetValue(BarcodeValueProperty); set => SetValue(BarcodeValueProperty, value); }
        public EncodingOptions BarcodeOptions { get => (EncodingOptions)GetValue(BarcodeOptionsProperty); set => SetValue(BarcodeOptionsProperty, value); }

        void Regenerate()
        {
            if (string.IsNullOrEmpty(BarcodeValue))
            {
                Source = null;
                return;
            }
            var options = BarcodeOptions ?? new EncodingOptions
            {
                Width = WidthRequest > 0 ? (int)WidthRequest : 0,
                Height = HeightRequest > 0 ? (int)HeightRequest : 0
            };
            var pixelData = new BarcodeWriterPixelData { Format = BarcodeFormat, Options = options }.Write(BarcodeValue);
            byte[] png;
            using (var bitmap = new SKBitmap(new SKImageInfo(pixelData.Width, pixelData.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                Marshal.Copy(pixelData.Pixels, 0, bitmap.GetPixels(), pixelData.Pixels.Length);
                using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                    png = data.ToArray();
            }
            Source = ImageSource.FromStream(() => new MemoryStream(png));
        }
    }
}
