using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Telerik.XamarinForms.DataControls;
using DorveLor.Core.ViewModels;
using Telerik.XamarinForms.DataControls.ListView;
using DorveLor.Core.Controls;
using DorveLor.Core.Converters;
using ButtonCircle.FormsPlugin.Abstractions;
using ButtonCircle.FormsPlugin.Abstractions.Enums;
using Torretec.Common.Behaviors;

namespace DorveLor.Core.Pages
{
    public partial class ScheduledBookingsListPage : ContentPage
    {

        private ScheduledBookingsListPageViewModel _viewModel;
        private ScheduledPatientSearchResult _searchRequest;
        private RadListView radListView;
        bool patientsLoaded = false;
        public ScheduledBookingsListPage()
        {
            InitializeComponent();
            _viewModel = new ViewModels.ScheduledBookingsListPageViewModel();
            BindingContext = _viewModel;
            _viewModel.RefreshBookings();
            _viewModel.PatientsRefreshed += Refresh;
            _viewModel.RequestScroll += _viewModel_RequestScroll;

            patientsLoaded = false;
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("DisplayFormatConverter", new GroupHeaderDisplayFormatConverter());
            Resources.Add("ListViewItemTemplate", new DataTemplate(LoadListViewItemTemplate));
            Resources.Add("ListViewGroupHeaderTemplate", new DataTemplate(LoadListViewGroupHeaderTemplate));

            Title = "Scheduled Bookings";

            var titleLabel = new Label
            {
                Text = "Scheduled Bookings",
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var refreshButton = new CircleButton
            {
                HorizontalOptions = LayoutOptions.End,
                FontIcon = Fonts.Material,
                Icon = "md-refresh",
                FontSize = 20,
                TextColor = Color.White,
                BorderRadius = 100,
                HeightRequest = 40,
                WidthRequest = 40,
                BorderColor = (Color)Application.Current.Resources["PrimaryColor"],
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
            };
            refreshButton.SetBinding(Button.CommandProperty, "RefreshCommand");

            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Spacing = 0
            };
            titleView.Children.Add(titleLabel);
            titleView.Children.Add(refreshButton);
            NavigationPage.SetTitleView(this, titleView);

            var searchBar = new SearchBar
            {
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            searchBar.SetBinding(SearchBar.TextProperty, "SearchText");
            searchBar.SetBinding(SearchBar.PlaceholderProperty, new Binding("EmptyPatientListDisplay", stringFormat: "Find {0}"));
            searchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            var textChangedBehavior = new EventToCommandBehavior { EventName = "TextChanged" };
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SearchBarTextChangedCommand");
            searchBar.Behaviors.Add(textChangedBehavior);

            var noItemsIcon = new Label
            {
                Text = "\uF133",
                StyleClass = new List<string> { "FAIcon" },
                FontSize = 30,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["AccentColor"]
            };

            var noItemsLabel = new Label
            {
                Text = "No Scheduled Bookings",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            noItemsLabel.SetBinding(IsVisibleProperty, "NoItems");

            var noItemsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            noItemsLayout.SetBinding(IsVisibleProperty, "NoItems");
            noItemsLayout.Children.Add(noItemsIcon);
            noItemsLayout.Children.Add(noItemsLabel);

            radListView = new RadListView
            {
                StyleId = "radListView",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = (DataTemplate)Resources["ListViewItemTemplate"],
                GroupHeaderTemplate = (DataTemplate)Resources["ListViewGroupHeaderTemplate"],
                IsPullToRefreshEnabled = true
            };
            radListView.NativeControlLoaded += ListView_NativeControlLoaded;
            radListView.SetBinding(IsVisibleProperty, new Binding("NoItems", converter: (IValueConverter)Application.Current.Resources["InverseBoolConverter"]));
            radListView.SetBinding(RadListView.SelectedItemProperty, new Binding("SelectedPatient", BindingMode.TwoWay));
            radListView.SetBinding(RadListView.ItemsSourceProperty, "Patients");
            radListView.SetBinding(RadListView.SortDescriptorsProperty, new Binding("SortDescriptors", BindingMode.OneWayToSource));
            radListView.RefreshRequested += radListView_RefreshRequested;
            radListView.SetBinding(RadListView.IsPullToRefreshActiveProperty, "Refreshing");
            radListView.GroupDescriptors.Add(new PropertyGroupDescriptor { PropertyName = "StartDate" });

            var listLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["LightGrayColor"]
            };
            listLayout.Children.Add(noItemsLayout);
            listLayout.Children.Add(radListView);

            var searchAndListLayout = new StackLayout();
            searchAndListLayout.Children.Add(searchBar);
            searchAndListLayout.Children.Add(listLayout);

            var sortButton = new CircleButton
            {
                FontIcon = Fonts.Material,
                Icon = "md-sort",
                FontSize = 30,
                TextColor = Color.White,
                BorderRadius = 100,
                HeightRequest = 80,
                WidthRequest = 80,
                BorderColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = (Color)Application.Current.Resources["PrimaryBlue"]
            };
            sortButton.SetBinding(Button.CommandProperty, "SortCommand");

            var loadingOverlay = new LoadingOverlay
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            loadingOverlay.SetBinding(LoadingOverlay.LoadingProperty, "GettingThingsReady");
            loadingOverlay.SetBinding(LoadingOverlay.ProgressProperty, "UploadProgress");
            loadingOverlay.SetBinding(LoadingOverlay.ProgressTextProperty, "ProgressText");

            var contentGrid = new Grid
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contentGrid.Children.Add(searchAndListLayout);
            contentGrid.Children.Add(sortButton);
            contentGrid.Children.Add(loadingOverlay);

            var practicePicker = new BindablePicker
            {
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };
            practicePicker.SetBinding(BindablePicker.ItemsSourceProperty, "Practices");
            practicePicker.SetBinding(BindablePicker.SelectedValueProperty, "SelectedPracticeId");
            practicePicker.SetBinding(IsVisibleProperty, "ShowFacilityFilter");

            var mainLayout = new StackLayout { Spacing = 0 };
            mainLayout.Children.Add(contentGrid);
            mainLayout.Children.Add(practicePicker);

            Content = mainLayout;
        }

        private void _viewModel_RequestScroll(object sender, object e)
        {
            if (radListView != null)
            {
                try
                {
                    GroupScrollPosition position;
                    int index = 0;
                    // Any argument that is not a DateTime is treated like no date and scrolls to
                    // the first group.
                    DateTime? selectedDate = e as DateTime?;
                    if (selectedDate.HasValue)
                    {
                        // Today's date keeps index 0 and scrolls to the first visible item, so
                        // jumping to today lands at the start of the list rather than on a named
                        // group.
                        if (selectedDate.Value.Date != DateTime.Now.Date)
                        {
                            var displayFormat = DependencyService.Get<IFileSystem>().GetDateString(selectedDate.Value);
                            // A match needs the group name to equal the string GetDateString
                            // returns for the chosen date, so group headers and that formatter
                            // must agree.
                            index = radListView.Groups.IndexOf(radListView.Groups.FirstOrDefault(x => (x as IGroup).GroupName as String == displayFormat));
                            position = GroupScrollPosition.Top;
                        }
                        else
                        {
                            position = GroupScrollPosition.FirstVisibleItem;
                        }
                    }
                    else
                        position = GroupScrollPosition.FirstVisibleItem;

                    radListView.ScrollToGroup(index, position, true);
                }
                catch (Exception ex)
                {
                    // Scroll failures are logged and swallowed so a bad jump cannot bring the page
                    // down.
                    DependencyService.Get<IFileSystem>().LogException(ex, typeof(ScheduledBookingsListPageViewModel), "RefreshBookings");
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The refresh only runs once a non-empty list has arrived, so the first appearance
            // does not start a second load on top of the constructor's.
            if (patientsLoaded)
                radListView?.RefreshPullToRefresh();
        }

        void Refresh(object sender, List<ScheduledPatientSearchResult> patients)
        {
            // A null or empty result clears the rows instead of leaving stale bookings, and leaves
            // patientsLoaded unchanged.
            if (patients == null || patients.Count == 0)
            {
                radListView.ItemsSource = null;
                return;
            }

            patientsLoaded = true;

            TelerikCheck();
            radListView.ItemsSource = patients;
        }

        void TelerikCheck()
        {
            if (radListView?.NativeControl == null)
            {
                radListView.NativeControlLoaded += ListView_NativeControlLoaded;
                return;
            }
            return;
        }

        private void ListView_NativeControlLoaded(object sender, EventArgs e)
        {
            TelerikCheck();
        }

        public void radListView_RefreshRequested(object sender, PullToRefreshRequestedEventArgs e)
        {
            // The spinner stops through the Refreshing binding, not here.
            _viewModel.RefreshBookings();
        }
    }
}
