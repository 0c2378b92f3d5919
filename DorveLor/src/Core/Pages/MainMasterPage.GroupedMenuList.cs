/*
 * Sets up the side menu page: a Telerik list whose items are grouped by their TaskGroupName
 * property, with group headers that expand or collapse when tapped and menu rows that hand their
 * action to the page's view model. The constructor wires the grouping, hides the navigation bar
 * and attaches the tap handlers. A code-built row template shows a chevron or arrow beside a bold
 * title, chosen by the item's Collapsed value.
 */
using FFImageLoading.Forms;
using DorveLor.Core.ViewModels;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMasterPage : ContentPage
    {
		public MainMasterPage ()
		{
			InitializeComponent();
            // The property name is matched as a string against each item, and the groups are
            // ordered ascending by that value.
            listView.GroupDescriptors.Add(new PropertyGroupDescriptor()
            {
                PropertyName = "TaskGroupName",
                SortMode = ListSortMode.Ascending
            });
            NavigationPage.SetHasNavigationBar(this, false);
            listView.ItemTap += listView_ItemTap;
            // Replaces the list's built-in group header tap behaviour with the toggle command
            // defined below.
            listView.GroupHeaderTapCommand = new GroupHeaderTapCommand();
        }

        private async void listView_ItemTap(object sender, ItemTapEventArgs e)
        {
            // Only MenuItems rows trigger an action; a tap on any other item type does nothing.
            if (e.Context.Item is MenuItems menu)
            {
                (BindingContext as MasterViewModel).PerformMenuAction(menu.Identifier, menu.ActionCommand);
                // Leaves no row selected once the action has been handed off.
                listView.SelectedItem = null;
                return;
            }
        }

        /// <summary>
        /// Each row is a two-column grid: a fixed 16-unit column holds the state icon and the
        /// remaining width holds the title.
        /// </summary>
        private DataTemplate CreateMenuRowTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 4,
                    HeightRequest = 40,
                    RowSpacing = 0,
                    Padding = new Thickness(16, 0, 0, 0)
                };
                // A dynamic resource follows later changes to the TertiaryBlue entry.
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "TertiaryBlue");
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
                grid.ColumnDefinitions.Add(new ColumnDefinition());

                var expandedIcon = new CachedImage
                {
                    Source = "chevron_down",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(expandedIcon, 0);
                // Both icons share column 0 and have opposite bindings, so only one shows:
                // Collapsed false shows the chevron and true shows the arrow.
                expandedIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Collapsed", converter: GetInverseBoolConverter()));
                grid.Children.Add(expandedIcon);

                var collapsedIcon = new CachedImage
                {
                    Source = "arrow_white",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(collapsedIcon, 0);
                collapsedIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Collapsed"));
                grid.Children.Add(collapsedIcon);

                var title = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(title, 1);
                title.SetBinding(Label.TextProperty, new Binding("Identifier"));
                grid.Children.Add(title);

                return new ListViewTemplateCell { View = grid };
            });
        }

        /// <summary>
        /// Looks in the page's own resources first and falls back to the application-wide
        /// dictionary.
        /// </summary>
        private IValueConverter GetInverseBoolConverter()
        {
            if (Resources != null && Resources.TryGetValue("InverseBoolConverter", out var converter))
            {
                return (IValueConverter)converter;
            }

            return (IValueConverter)Application.Current.Resources["InverseBoolConverter"];
        }
    }

    public class GroupHeaderTapCommand : ListViewCommand
    {
        public GroupHeaderTapCommand()
        {
            // The Id ties this command to the list's GroupHeaderTap action so the list runs it on
            // header taps.
            this.Id = CommandId.GroupHeaderTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // Expects a GroupHeaderContext; flipping IsExpanded makes each tap alternate between
            // expanding and collapsing the group.
            var context = parameter as GroupHeaderContext;

            context.IsExpanded = !context.IsExpanded;
        }
    }
}
