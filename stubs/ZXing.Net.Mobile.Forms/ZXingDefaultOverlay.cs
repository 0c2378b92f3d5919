// Stand-in for ZXing.Net.Mobile.Forms.ZXingDefaultOverlay: the text shown over the scanner.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty TopTextProperty = BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty,
            propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).top.Text = (string)n);
        /// <summary>
        /// This is stored only: the stub draws no flash button, which the library's overlay shows
        /// when this is true.
        /// </summary>
        public static readonly BindableProperty ShowFlashButtonProperty = BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        readonly Label top = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Start };

        public ZXingDefaultOverlay()
        {
            Children.Add(top);
        }

        public string TopText { get => (string)GetValue(TopTextProperty); set => SetValue(TopTextProperty, value); }
        public bool ShowFlashButton { get => (bool)GetValue(ShowFlashButtonProperty); set => SetValue(ShowFlashButtonProperty, value); }
    }
}
