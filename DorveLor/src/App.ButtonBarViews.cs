/*
 * Builds the Xamarin.Forms views for pages with a bottom button bar: a header cell showing an
 * icon, a title and a divider, and a frame that stacks page content above the bar. The header cell
 * binds to ButtonBarImageSource and PageHeader on its binding context. The frame relies on
 * ContentPresenter and TemplateBinding, so it only works as a control template's content, with the
 * templated page supplying the content and BottomBarNav.
 */
using Xamarin.Forms;

using DorveLor.Core.Controls;

namespace DorveLor {
    public partial class App : Application {
        /// <summary>Cell with the button bar image, the page header below it and a divider line.</summary>
        ViewCell CreatePageHeaderCell() {
            // On any platform other than iOS or Android the size is 0, so the image requests zero
            // width and height.
            double iconSize =
                Device.RuntimePlatform == Device.iOS ? 20d
                : Device.RuntimePlatform == Device.Android ? 30d
                : 0d;

            var layout = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical
            };

            var image = new Image {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = iconSize,
                WidthRequest = iconSize
            };
            image.SetBinding(Image.SourceProperty, "ButtonBarImageSource");
            layout.Children.Add(image);

            // Reading Resources["PrimaryColor"] needs that key present and holding a Color when
            // the cell is built.
            var header = new Label {
                TextColor = (Color)Resources["PrimaryColor"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            header.SetBinding(Label.TextProperty, "PageHeader");
            layout.Children.Add(header);

            // One-unit-high full-width box that serves as the divider under the header.
            layout.Children.Add(new BoxView {
                HeightRequest = 1d,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });

            return new ViewCell { View = layout };
        }

        /// <summary>Page frame: the page content on top, the bottom navigation button bar below.</summary>
        View CreateButtonBarPage() {
            // Spacing 0 keeps the bar flush against the content above it.
            var layout = new StackLayout {
                StyleId = "TestName",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d
            };

            // Shows the templated page's Content; expanding it pushes the End-aligned bar to the
            // bottom.
            layout.Children.Add(new ContentPresenter {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });

            var buttonBar = new BindableButtonBar {
                VerticalOptions = LayoutOptions.End
            };
            // TemplateBinding resolves against the templated page, not the bar's own binding
            // context.
            buttonBar.SetBinding(BindableButtonBar.ItemsSourceProperty, new TemplateBinding("BottomBarNav"));
            // Set as a plain value, so each bar item's view comes from CreateButtonBarItem.
            buttonBar.SetValue(BindableButtonBar.ItemTemplateProperty, new DataTemplate(CreateButtonBarItem));
            layout.Children.Add(buttonBar);

            return layout;
        }
    }
}
