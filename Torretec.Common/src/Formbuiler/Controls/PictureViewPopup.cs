/*
 * Popup that shows the picture at the ImageUrl property of whatever the caller sets as its
 * BindingContext. A tap on the picture closes every open popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Torretec.Common.Formbuiler.Controls
{
    /// <summary>
    /// Popup showing the picture bound as ImageUrl; a tap closes it.
    /// </summary>
    public class PictureViewPopup : PopupPage
    {
        public PictureViewPopup()
        {
            var image = new Image { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            // Without a BindingContext that has ImageUrl, the image stays empty.
            image.SetBinding(Image.SourceProperty, "ImageUrl");
            var close = new TapGestureRecognizer();
            close.Tapped += async (s, e) => await PopupNavigation.Instance.PopAllAsync();
            image.GestureRecognizers.Add(close);
            Content = new Frame { Padding = 5, Margin = 20, BackgroundColor = Color.White, Content = image };
        }
    }
}
