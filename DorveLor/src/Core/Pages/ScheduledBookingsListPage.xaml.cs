/*
 * Builds the scheduled bookings page entirely in code and binds every control to the
 * BindingContext. InitializeComponent registers the templates and converter, then assembles the
 * title view, search bar, empty-state message, list grouped by StartDate, sort button, loading
 * overlay and practice picker. ExpandToday collapses all date groups and opens today's. It runs
 * when the native list loads and after the page model raises DataLoaded. Pulling to refresh calls
 * RefreshData on the page model.
 */
using System;
using System.Linq;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveLor.Core.PageModels;
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls;
using DorveLor.Core.Controls;
using DorveLor.Core.Converters;
using ButtonCircle.FormsPlugin.Abstractions;
using ButtonCircle.FormsPlugin.Abstractions.Enums;
using Torretec.Common.Behaviors;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduledBookingsListPage : ContentPage
    {
        public ScheduledBookingsListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigned only inside InitializeComponent, so ExpandToday relies on that having run.
        /// </summary>
        private RadListView radListView;

        /// <summary>
        /// Resources are filled before any control is built, because the list view reads its item
        /// and group header templates from them.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("DisplayFormatConverter", new GroupHeaderDisplayFormatConverter());
            Resources.Add("ListViewItemTemplate", new DataTemplate(new BookingCellTemplate().LoadDataTemplate));
            Resources.Add("ListViewGroupHeaderTemplate", new DataTemplate(LoadGroupHeaderTemplate));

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

        /// <summary>
        /// Each change to this page-model type adds another DataLoaded handler.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is ScheduledConsultationsListPageModel pageModel)
            {
#pragma warning disable 4014
                // The event may be raised off the UI thread, so expansion is marshalled to the
                // main thread before the list view is touched.
                pageModel.DataLoaded += (sender, e) =>
                	Device.BeginInvokeOnMainThread(() =>
                	{
                		ExpandToday();
                	});
#pragma warning restore 4014
            }
        }

        private void D_DataLoaded(object sender, EventArgs e)
        {
            this.ExpandToday();
        }

        /// <summary>
        /// Gives ExpandToday a second trigger, once the native list control exists, besides the
        /// DataLoaded path.
        /// </summary>
        private void ListView_NativeControlLoaded(object sender, EventArgs e)
        {
            this.ExpandToday();
        }

        /// <summary>
        /// Collapses every date group, then opens only the group dated today, if there is one.
        /// </summary>
        private void ExpandToday()
        {
            // Any exception is swallowed, so a failure leaves the groups as they were.
            try
            {
                var dataView = this.radListView.GetDataView();
                dataView.CollapseAll();
                var uu = dataView.GetGroups();
                // Group keys are cast to DateTime and matched against today at midnight, so only a
                // key with no time part matches.
                var group = uu.FirstOrDefault(o => (DateTime) o.Key == DateTime.Now.Date);
                if (group != null)
                {
                    // After CollapseAll the group is normally collapsed, so ExpandGroup is called
                    // only when the check finds it closed.
                    var isExp = dataView.GetIsExpanded(group);
                    if (!isExp) dataView.ExpandGroup(group);
                }
            }
            catch
            {
            }
        }

        private void radListView_RefreshRequested(object sender, PullToRefreshRequestedEventArgs e)
        {
            // Refresh runs only when the binding context is this page model type.
            var viewModel = BindingContext as ScheduledBookingsListPageModel;
            if (viewModel != null)
            {
                viewModel.RefreshData();
            }
        }
    }
}
