/*
 * Builds the item template for the menu list. Each row is a horizontal stack: a cached icon, a
 * one-unit white vertical separator, and a text column holding a header and an optional subheader.
 * These are bound to the item's ImageSource, PageHeader and PageSubHeader properties. The
 * converter that decides whether a subheader exists is looked up by key, first in the page's
 * resources and then in the application's.
 */
using FFImageLoading.Forms;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace DorveLor.Core.Pages
{
    public partial class MainMasterPage : ContentPage
    {
        private const string InverseNullOrEmptyConverterKey = "InverseNullOrEmptyConverter";

        private DataTemplate CreateMenuItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The lookup runs inside the factory, so it repeats for every cell the template
                // creates. If the key is found nowhere, null is passed as the converter to both
                // bindings below.
                var inverseNullOrEmptyConverter = FindConverter(InverseNullOrEmptyConverterKey);

                var icon = new CachedImage
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 25d,
                    Aspect = Aspect.AspectFit
                };
                icon.SetBinding(CachedImage.SourceProperty, "ImageSource");

                var iconContainer = new StackLayout
                {
                    Padding = new Thickness(10d, 0d, 10d, 0d),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 25d
                };
                iconContainer.Children.Add(icon);

                var separator = new BoxView
                {
                    WidthRequest = 1d,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };

                var headerLabel = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                headerLabel.SetBinding(Label.TextProperty, "PageHeader");

                var subHeaderLabel = new Label
                {
                    TextColor = Color.WhiteSmoke,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                subHeaderLabel.SetBinding(Label.TextProperty, "PageSubHeader");
                // The subheader label is hidden when the converter reports PageSubHeader as null
                // or empty.
                subHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PageSubHeader", converter: inverseNullOrEmptyConverter));

                // This trigger uses the same converted condition as the subheader's visibility.
                // When it matches, the text column's vertical padding drops from 10 to 5, while
                // horizontal padding stays 10.
                var subHeaderTrigger = new DataTrigger(typeof(StackLayout))
                {
                    Binding = new Binding("PageSubHeader", converter: inverseNullOrEmptyConverter),
                    Value = "True"
                };
                subHeaderTrigger.Setters.Add(new Setter
                {
                    Property = Xamarin.Forms.Layout.PaddingProperty,
                    Value = new Thickness(10d, 5d, 10d, 5d)
                });

                var textContainer = new StackLayout
                {
                    Padding = new Thickness(10d, 10d, 10d, 10d),
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                textContainer.Triggers.Add(subHeaderTrigger);
                textContainer.Children.Add(headerLabel);
                textContainer.Children.Add(subHeaderLabel);

                var row = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    Orientation = StackOrientation.Horizontal
                };
                row.Children.Add(iconContainer);
                row.Children.Add(separator);
                row.Children.Add(textContainer);

                // The row is wrapped in the Telerik list view's cell type so the list can host it.
                return new ListViewTemplateCell { View = row };
            });
        }

        private IValueConverter FindConverter(string key)
        {
            // Page resources take precedence over application resources. If the page holds the key
            // with a value that is not an IValueConverter, the method returns null instead of
            // falling through to the application's resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as IValueConverter;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }

            return null;
        }
    }
}
