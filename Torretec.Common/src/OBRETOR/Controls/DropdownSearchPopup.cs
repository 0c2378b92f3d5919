/*
 * Builds the popup in code, and every control is bound by property name to the page's binding
 * context, with no logic of its own. Searching, loading, the no-results state and closing are all
 * driven by the bound model's properties and commands.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace OBRETOR.Controls
{
    /// <summary>
    /// Search popup of a lookup entry, bound to a DropSearchPageModel: a search box, the matching
    /// options (choosing one sets SelectedLookup), and Clear / Cancel.
    /// </summary>
    public class DropdownSearchPopup : PopupPage
    {
        public DropdownSearchPopup()
        {
            var search = new SearchBar { Placeholder = "Search" };
            // The bindings name properties by string. Renaming SearchText or any other bound
            // property on the model breaks the binding silently instead of failing to compile.
            search.SetBinding(SearchBar.TextProperty, "SearchText");

            var loading = new ActivityIndicator();
            loading.SetBinding(ActivityIndicator.IsRunningProperty, "Loading");
            // Both the spinner's running state and its visibility follow Loading, so it takes no
            // room while idle.
            loading.SetBinding(IsVisibleProperty, "Loading");

            var noResults = new Label { Text = "No results found", HorizontalTextAlignment = TextAlignment.Center };
            noResults.SetBinding(IsVisibleProperty, "NoContacts");

            var list = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, "DisplayText");
                    cell.SetBinding(TextCell.DetailProperty, "DetailText");
                    return cell;
                })
            };
            list.SetBinding(ListView.ItemsSourceProperty, "FilteredContacts");
            // The two-way binding writes the tapped option back to SelectedLookup on the model.
            // With a one-way binding the choice would stay in the list only.
            list.SetBinding(ListView.SelectedItemProperty, "SelectedLookup", BindingMode.TwoWay);

            var clear = new Button { Text = "Clear" };
            clear.SetBinding(Button.CommandProperty, "ClearCommand");
            var cancel = new Button { Text = "Cancel" };
            cancel.SetBinding(Button.CommandProperty, "CancelCommand");

            Content = new Frame
            {
                Margin = 20, Padding = 10, BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Children =
                    {
                        search, loading, noResults, list,
                        new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { clear, cancel } }
                    }
                }
            };
        }
    }
}
