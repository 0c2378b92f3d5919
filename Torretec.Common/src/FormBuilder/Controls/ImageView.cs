/*
 * Shows one picture full size in a popup. SetImage loads a file into the image, and a tap on the
 * picture closes the popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Torretec.Common.FormBuilder.Controls
{
    /// <summary>
    /// Popup showing one picture full size; a tap on it closes the popup.
    /// </summary>
    public class ImageView : PopupPage
    {
        readonly Image _image;

        public ImageView()
        {
            _image = new Image { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            var close = new TapGestureRecognizer();
            // PopAllAsync closes every open popup, not only this one.
            close.Tapped += async (s, e) => await PopupNavigation.Instance.PopAllAsync();
            _image.GestureRecognizers.Add(close);
            Content = new Frame { Padding = 5, Margin = 20, BackgroundColor = Color.White, Content = _image };
        }

        /// <summary>
        /// Call after construction; the path is read as a local file, not a URL.
        /// </summary>
        public void SetImage(string path)
        {
            _image.Source = ImageSource.FromFile(path);
        }
    }
}
