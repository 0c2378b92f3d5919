/*
 * Popup with a bold, centred title over a column of views the caller supplies. SetOptions fills
 * both and can be called again to change them.
 */
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Torretec.Common.Formbuiler.Controls
{
    /// <summary>
    /// Popup listing a title and the given option views (usually buttons) one under the other.
    /// </summary>
    public class ListViewPopup : PopupPage
    {
        readonly Label _title;
        readonly StackLayout _options;

        public ListViewPopup()
        {
            _title = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            _options = new StackLayout { Spacing = 10 };
            Content = new Frame
            {
                Margin = 20, Padding = 15, BackgroundColor = Color.White, VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout { Children = { _title, _options } }
            };
        }

        public void SetOptions(string title, List<View> options)
        {
            _title.Text = title;
            // Clearing first makes a second call replace the options instead of appending to them.
            // options must not be null, since the loop reads it directly.
            _options.Children.Clear();
            foreach (var option in options)
                _options.Children.Add(option);
        }
    }
}
