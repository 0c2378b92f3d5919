/*
 * Side menu page whose Telerik list view shows only navigation items marked visible, and which
 * lets other code get that list view or collapse one of its groups by key.
 */
using Acr.UserDialogs;
using DorveLor.Core.Navigation.Containers;
using System;
using System.Linq;
using Telerik.XamarinForms.Common.Data;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMasterPage : ContentPage
    {
        public MainMasterPage()
        {
            InitializeComponent();

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // Each item is passed to VisFilter, which casts it to CustomNavigationItemModel, so
            // any other item type would make the cast throw.
            MenuListView.FilterDescriptors.Add(new DelegateFilterDescriptor { Filter = VisFilter });
        }

        private bool VisFilter(object arg)
        {
            return ((ShellMasterDetailContainer.CustomNavigationItemModel)arg).IsVisible;
        }

        public Telerik.XamarinForms.DataControls.RadListView GetMenuListView()
        {
            return MenuListView;
        }

        private void ListView_NativeControlLoaded(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Collapses the group whose key equals group. A missing key or an already collapsed group
        /// changes nothing, and any exception is swallowed, including one from a group key that is
        /// not a string.
        /// </summary>
        public void CollapseItem(string group)
        {
            try
            {
                IDataViewCollection collection = MenuListView.GetDataView();
                var groups = collection.GetGroups();
                // Keys are compared as strings, so only grouping by a string value can match.
                var selectedGroup = groups.FirstOrDefault(o => ((string)o.Key) == group);

                if (selectedGroup != null)
                {
                    var isExpanded = collection.GetIsExpanded(selectedGroup);
                    if (isExpanded)
                        collection.CollapseGroup(selectedGroup);
                }
            }
            catch { }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
