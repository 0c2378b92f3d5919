/*
 * Builds in code the header card shown above a group of scheduled bookings: a white shadowed frame
 * holding a two-column grid whose two labels are bound through converters to the group's expand
 * state and to the group itself. Colors and converters are fetched by key, first from the page's
 * own resources and otherwise from the application's.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    public partial class ScheduledBookingsListPage : ContentPage
    {
        /// <summary>
        /// Builds the group header view: a card with the expand state text and the formatted group key.
        /// </summary>
        private object LoadGroupHeaderTemplate()
        {
            var frame = new Frame
            {
                Padding = new Thickness(5, 5, 2, 5),
                HasShadow = true,
                BackgroundColor = Color.White
            };

            var grid = new Grid();
            // The first column sizes to the expand-state text; the second takes the remaining
            // width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var expandedLabel = new Label
            {
                Margin = new Thickness(8, 12, 0, 6),
                TextColor = (Color)FindGroupHeaderResource("PrimaryBlue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            expandedLabel.SetBinding(Label.TextProperty,
                new Binding("IsExpanded", converter: (IValueConverter)FindGroupHeaderResource("GroupHeaderExpandedTextConverter")));
            grid.Children.Add(expandedLabel);

            var keyLabel = new Label
            {
                Margin = new Thickness(0, 12, 0, 6),
                TextColor = (Color)FindGroupHeaderResource("PrimaryBlue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start
            };
            // The path "." hands the converter the whole binding context, not one of its
            // properties.
            keyLabel.SetBinding(Label.TextProperty,
                new Binding(".",
                    converter: (IValueConverter)FindGroupHeaderResource("DisplayFormatConverter"),
                    converterParameter: new Binding(".")));
            // The expand label stays in the default column 0, so this puts the key to its right.
            Grid.SetColumn(keyLabel, 1);
            grid.Children.Add(keyLabel);

            frame.Content = grid;
            return frame;
        }

        private object FindGroupHeaderResource(string key)
        {
            // Page-level entries take precedence over application-wide ones with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // A key missing from both dictionaries makes this indexer throw rather than return
            // null.
            return Application.Current.Resources[key];
        }
    }
}
