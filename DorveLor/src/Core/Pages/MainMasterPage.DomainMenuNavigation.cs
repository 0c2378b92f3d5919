/*
 * Builds the app's side menu page and turns menu taps into navigation. The list-taking constructor
 * loads the given menu items into the list view. On platforms other than iOS it also hooks item
 * selection to OpenMenuItem. OpenMenuItem first runs an offline sync, then maps the item's
 * NavigationPage constant to a new view model and passes it to the tabbed page's RedirectWithTab.
 * CreateMenuItemCell builds, in code, a list template cell bound to the menu item's icon, header
 * and sub-header.
 */
using System;
using DorveLor.Core.Constants;
using DorveLor.Core.Interfaces;
using DorveLor.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using DorveLor.Core.Pages.Tasks;
using System.Collections.Generic;
using DorveLor.Core.Pages.WorkSchedule;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMasterPage : ContentPage
    {
        /// <summary>
        /// Only loads the XAML, so the list has no items and no selection handler.
        /// </summary>
        public MainMasterPage()
        {
            InitializeComponent();
        }

        public MainMasterPage(List<DomainObjects.Menu> menuItems)
        {
            // Any failure while building the page is logged and swallowed, so the page can still
            // be shown with an incomplete list.
            try
            {
                this.Title = "Contoso Mobile";

                InitializeComponent();

                // On iOS selection is turned off and no ItemSelected handler is attached, so this
                // page never calls OpenMenuItem from a selection there. On other platforms every
                // selection reaches OpenMenuItem.
                if(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    listView.SelectionMode = SelectionMode.None;

                }
                else
                {
                    listView.ItemSelected += listView_ItemSelected;
                }

                // The items are added to menuList before it becomes the ItemsSource.
                menuList.Add(menuItems);

                listView.ItemsSource = menuList;
            }
            catch(Exception ex)
            {
               ExceptionLogger.LogError(ex);
            }
        }

        /// <summary>
        /// The handler is async void, so it cannot pass errors back to the caller; OpenMenuItem
        /// catches its own. A selected item that is not a Menu casts to null, which OpenMenuItem
        /// skips after its sync.
        /// </summary>
        private async void listView_ItemSelected(object sender, Telerik.XamarinForms.DataControls.ListView.ItemSelectionEventArgs e)
        {
            await OpenMenuItem(e.DataItem as DomainObjects.Menu);
        }

        public async Task OpenMenuItem(DomainObjects.Menu item)
        {
            try
            {
                // The sync is awaited before the item is checked, so it runs even for a null item
                // or an unknown page.
                await DI.GetInstance<IOfflineSync>().RunOfflineSync();

                IBaseViewModel model = null;

                if (item != null)
                {
                    // Each match builds a fresh view model; for example, TASKS creates a new
                    // TaskListViewModel that goes to RedirectWithTab.
                    switch (item.NavigationPage)
                    {
                        case PageConstants.TASKS:
                            model = new TaskListViewModel();
                            break;

                        case PageConstants.APPOINTMENTS:
                            model = new AppointmentsListViewModel();
                            break;

                        case PageConstants.WORK_SCHEDULE:
                            model = new WorkSchedulePageViewModel();
                            break;

                        case PageConstants.UPDATE_LOC:
                            model = new UpdateLocationViewModel();
                            break;

                        case PageConstants.SIGNATURE:
                            model = new SignatureViewModel();
                            break;

                        case PageConstants.SETTINGS:
                            model = new SettingsViewModel();
                            break;

                        case PageConstants.SERVICE_LOGS:
                            model = new ServiceLogSelectionPageViewModel();
                            break;

                        default:
                            model = null;
                            break;

                    }

                    // Unknown page values leave model null, so nothing is navigated.
                    if (model != null)
                        DI.GetInstance<ITabbedMenuPage>().RedirectWithTab(model);
                }


            }
            catch (Exception ex)
            {
                // Errors from the sync or the redirect are logged, not rethrown, so an awaiting
                // caller sees normal completion.
                ExceptionLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Nests four layers: a padded layout with the PrimaryBlue resource, a WhiteSmoke rounded
        /// frame with 2 units of padding, a TertiaryBlue frame with the same corner radius, and a
        /// row holding the icon and text. The outer frame's padding shows as a thin light border
        /// around the inner frame.
        /// </summary>
        private Telerik.XamarinForms.DataControls.ListView.ListViewTemplateCell CreateMenuItemCell()
        {
            var outerLayout = new StackLayout
            {
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            outerLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryBlue");

            var outerFrame = new Frame
            {
                BackgroundColor = Color.WhiteSmoke,
                CornerRadius = 20f,
                HeightRequest = 40,
                HasShadow = true,
                Padding = new Thickness(2),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var innerFrame = new Frame
            {
                CornerRadius = 20f,
                HeightRequest = 40,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            innerFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "TertiaryBlue");

            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var iconLayout = new StackLayout
            {
                Padding = new Thickness(20, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var iconLabel = new Label
            {
                StyleClass = new List<string> { "FAIcon" },
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 25
            };
            // Bindings use the cell's binding context, so each item needs ImageSource, PageHeader
            // and PageSubHeader properties.
            iconLabel.SetBinding(Label.TextProperty, "ImageSource");
            iconLayout.Children.Add(iconLabel);
            rowLayout.Children.Add(iconLayout);

            var textLayout = new StackLayout
            {
                Padding = new Thickness(0, 10, 10, 10),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var headerLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Default, typeof(Label))
            };
            headerLabel.SetBinding(Label.TextProperty, "PageHeader");
            textLayout.Children.Add(headerLabel);

            object inverseNullOrEmptyConverter;
            // Looks in the page's resources first, then the application's. If neither holds it,
            // the as cast below yields null and the binding has no converter.
            if (!Resources.TryGetValue("InverseNullOrEmptyConverter", out inverseNullOrEmptyConverter))
                Application.Current?.Resources.TryGetValue("InverseNullOrEmptyConverter", out inverseNullOrEmptyConverter);

            var subHeaderLabel = new Label
            {
                TextColor = Color.WhiteSmoke,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            subHeaderLabel.SetBinding(Label.TextProperty, "PageSubHeader");
            // The sub-header's visibility is bound to PageSubHeader through that converter, as
            // well as its text.
            subHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PageSubHeader", converter: inverseNullOrEmptyConverter as IValueConverter));
            textLayout.Children.Add(subHeaderLabel);

            rowLayout.Children.Add(textLayout);
            // Nesting runs from the inside out: row into inner frame, inner frame into outer
            // frame, outer frame into the outer layout, which becomes the cell's view.
            innerFrame.Content = rowLayout;
            outerFrame.Content = innerFrame;
            outerLayout.Children.Add(outerFrame);

            return new Telerik.XamarinForms.DataControls.ListView.ListViewTemplateCell
            {
                View = outerLayout
            };
        }
    }
}
