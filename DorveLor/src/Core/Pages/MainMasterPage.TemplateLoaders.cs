/*
 * Builds in code the cell template for each entry of the page's Telerik list view: a fixed-width
 * icon column, a one-unit white separator, and a text column with a header over a smaller
 * subheader. LoadDataTemplate assembles the views and binds them to the item's ImageSource,
 * PageHeader and PageSubHeader values. Converters are fetched through FindResource, which searches
 * the element resources in parentValues before the application resources. ListTemplateLoader holds
 * the same two fields.
 */
#pragma warning disable RCS1213, IDE1006

using System.Collections.Generic;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace DorveLor.Core.Pages
{

    public partial class MainMasterPage : ContentPage
    {
        private sealed class MenuItemTemplateLoader
        {
            /// <summary>
            /// Searched in array order, so the first VisualElement whose Resources hold a key wins;
            /// a null array sends every lookup straight to the application resources.
            /// </summary>
            internal object[] parentValues;
            internal MainMasterPage root;

            internal object LoadDataTemplate()
            {
                var templateCell = new ListViewTemplateCell();

                var itemLayout = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    Orientation = StackOrientation.Horizontal
                };

                var iconLayout = new StackLayout
                {
                    Padding = new Thickness(10d, 0d, 10d, 0d),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 25d
                };

                var iconLabel = new Label
                {
                    StyleClass = new List<string>
                    {
                        "FAIcon",
                    },
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The icon is text, not an image: the label shows the bound ImageSource value,
                // styled by the FAIcon class.
                iconLabel.SetBinding(Label.TextProperty, new Binding("ImageSource"));

                iconLayout.Children.Add(iconLabel);
                // Children of a horizontal StackLayout render left to right in the order added, so
                // the icon must come before the separator and the text column.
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

                // When the converter's output for PageSubHeader matches "True", the trigger lowers
                // the text column's top and bottom padding from 10 to 5 to make room for the
                // second line.
                var subHeaderTrigger = new DataTrigger(typeof(StackLayout))
                {
                    Binding = new Binding("PageSubHeader", converter: (IValueConverter)FindResource("InverseNullOrEmptyConverter")),
                    Value = "True"
                };
                subHeaderTrigger.Setters.Add(new Setter
                {
                    Property = Layout.PaddingProperty,
                    Value = new Thickness(10d, 5d, 10d, 5d)
                });
                textLayout.Triggers.Add(subHeaderTrigger);

                var headerLabel = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                headerLabel.SetBinding(Label.TextProperty, new Binding("PageHeader"));
                textLayout.Children.Add(headerLabel);

                var subHeaderLabel = new Label
                {
                    TextColor = Color.WhiteSmoke,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                subHeaderLabel.SetBinding(Label.TextProperty, new Binding("PageSubHeader"));
                // Uses the same converter over PageSubHeader as the padding trigger, so the
                // label's visibility and the reduced padding change together.
                subHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PageSubHeader", converter: (IValueConverter)FindResource("InverseNullOrEmptyConverter")));
                textLayout.Children.Add(subHeaderLabel);

                itemLayout.Children.Add(textLayout);
                templateCell.View = itemLayout;
                return templateCell;
            }

            /// <summary>
            /// Example: a key missing from every parent and from the application ends in
            /// KeyNotFoundException, so LoadDataTemplate fails rather than building a binding with
            /// a null converter.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        {
                            return value;
                        }
                    }
                }

                // If Application.Current is null, this check fails and the lookup falls through to
                // the exception.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                {
                    return applicationValue;
                }

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }

        private sealed partial class ListTemplateLoader
        {
            /// <summary>
            /// Both fields have the same roles as in MenuItemTemplateLoader.
            /// </summary>
            internal object[] parentValues;
            internal MainMasterPage root;
        }
    }
}
