/*
 * Builds the row template for a Telerik list view as a cell whose view is one horizontal strip.
 * From left to right the strip holds a themed accent bar, an icon label, a white one-unit divider
 * and a vertical text stack. The labels bind by path to PageHeader, PageSubHeader and ImageSource
 * on the row's item. A fresh cell and view tree are created on each call.
 */
using FFImageLoading.Forms;
using DorveLor.Core.Helpers;
using Torretec.Common.PushNotifications;
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#pragma warning disable XAML0001

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMasterPage : ContentPage
    {
        private object LoadMenuItemTemplate()
        {
            var cell = new ListViewTemplateCell();

            var itemLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal
            };

            var accentBar = new BoxView
            {
                WidthRequest = 12d,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // A dynamic resource keeps the bar's colour tied to the "TertiaryBlue" key, so the bar
            // changes when that resource is replaced at runtime.
            accentBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "TertiaryBlue");
            itemLayout.Children.Add(accentBar);

            var iconLayout = new StackLayout
            {
                Padding = new Thickness(10d, 0d, 10d, 0d),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25d
            };
            var iconLabel = new Label
            {
                StyleClass = new List<string> { "FAIcon" },
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The icon is drawn as text, and the FAIcon style class supplies its font, so
            // ImageSource must be a string or other text value.
            iconLabel.SetBinding(Label.TextProperty, "ImageSource");
            iconLayout.Children.Add(iconLabel);
            itemLayout.Children.Add(iconLayout);

            var separator = new BoxView
            {
                WidthRequest = 1d,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            itemLayout.Children.Add(separator);

            var textLayout = new StackLayout
            {
                Padding = new Thickness(10d, 10d, 10d, 10d),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var headerLabel = new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
            };
            headerLabel.SetBinding(Label.TextProperty, "PageHeader");
            textLayout.Children.Add(headerLabel);

            var subHeaderLabel = new Label
            {
                TextColor = Color.WhiteSmoke,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            subHeaderLabel.SetBinding(Label.TextProperty, "PageSubHeader");
            // The page's own resources are searched first and the application's resources second.
            // If neither has the key, the application indexer throws.
            var inverseNullOrEmptyConverter = Resources.TryGetValue("InverseNullOrEmptyConverter", out var converter)
                ? converter
                : Application.Current.Resources["InverseNullOrEmptyConverter"];
            // The converter under this key decides visibility from PageSubHeader. The cast fails
            // if that resource is not an IValueConverter.
            subHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PageSubHeader", converter: (IValueConverter)inverseNullOrEmptyConverter));
            textLayout.Children.Add(subHeaderLabel);

            itemLayout.Children.Add(textLayout);

            // The cell's view is the whole strip, which is then returned as an object.
            cell.View = itemLayout;
            return cell;
        }
    }
}
