/*
 * Builds, in code, the template cell that shows one entry of the master page's Telerik list view
 * as a horizontal row: an accent bar, an icon, a thin white divider, then a header and subheader
 * stacked vertically. The icon and text are bound by property name, so their values come from each
 * list item's binding context rather than being set here. The subheader's visibility goes through
 * a converter that is looked up first in the page's resources and then in the application's.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;

using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMasterPage : ContentPage
    {
        /// <summary>
        /// Each call returns a new cell; its bindings resolve only once the list view assigns an
        /// item as the cell's binding context.
        /// </summary>
        private ListViewTemplateCell CreateMenuItemCell()
        {
            var itemLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal
            };

            var accentBox = new BoxView
            {
                WidthRequest = 12d,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // A dynamic resource reference, unlike a fixed color, recolors existing cells if the
            // TertiaryBlue resource is replaced at runtime.
            accentBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "TertiaryBlue");
            itemLayout.Children.Add(accentBox);

            var iconLayout = new StackLayout
            {
                Padding = new Thickness(10d, 0d, 10d, 0d),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25d
            };
            var iconImage = new CachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 25d,
                Aspect = Aspect.AspectFit
            };
            // The icon source is read from the item's ImageSource property.
            iconImage.SetBinding(CachedImage.SourceProperty, "ImageSource");
            iconLayout.Children.Add(iconImage);
            itemLayout.Children.Add(iconLayout);

            var dividerBox = new BoxView
            {
                WidthRequest = 1d,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            itemLayout.Children.Add(dividerBox);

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

            object converter;
            // The page's own resources take precedence over the application's; if neither holds
            // the key, converter stays null and the binding below is built without a converter.
            if (Resources == null || !Resources.TryGetValue("InverseNullOrEmptyConverter", out converter))
                Application.Current.Resources.TryGetValue("InverseNullOrEmptyConverter", out converter);
            // The subheader's visibility follows PageSubHeader through the converter, so it is
            // decided per item.
            subHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PageSubHeader", converter: (IValueConverter)converter));
            textLayout.Children.Add(subHeaderLabel);

            itemLayout.Children.Add(textLayout);

            return new ListViewTemplateCell
            {
                View = itemLayout
            };
        }
    }
}
