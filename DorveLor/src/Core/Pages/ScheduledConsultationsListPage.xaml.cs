/*
 * Keeps the list's groups collapsed except the one whose key is today's date. This is re-applied
 * when the native list control loads and each time the bound page model raises DataLoaded.
 * Pull-to-refresh requests are passed to the model's RefreshData.
 */
using System;
using System.Linq;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.Common.Data;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific; 
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduledConsultationsListPage : ContentPage
    {
        public ScheduledConsultationsListPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var model = BindingContext as PageModels.ScheduledConsultationsListPageModel;
            if (model != null)
            {
                model.DataLoaded += (sender, e) =>
                {
                    // ExpandToday changes the list control, so the call is posted to the main
                    // thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ExpandToday();
                    });
                };
            }
        }

        private void D_DataLoaded(object sender, EventArgs e)
        {
            ExpandToday();
        }
 
        private void ListView_NativeControlLoaded(object sender, System.EventArgs e)
        {
            ExpandToday();
        }

        void ExpandToday()
        {
            try
            {
                var dataView = radListView.GetDataView();
                // Collapsing everything first leaves today's group as the only open one.
                dataView.CollapseAll();
                var groups = dataView.GetGroups();
                // Keys are cast to DateTime and compared with midnight today. A key with a time
                // part never matches, and a non-date key throws, which the empty catch swallows,
                // leaving all groups collapsed.
                var todaysGroup = groups.FirstOrDefault(o => (DateTime)o.Key == DateTime.Now.Date);
                if (todaysGroup != null)
                {
                    var isExpanded = dataView.GetIsExpanded(todaysGroup);
                    if (!isExpanded) dataView.ExpandGroup(todaysGroup);
                }
            }
            catch
            {
            }

        }

        void radListView_RefreshRequested(object sender, PullToRefreshRequestedEventArgs e)
        {
            var model = BindingContext as PageModels.ScheduledConsultationsListPageModel;
            // With any other binding context, a pull-to-refresh does nothing.
            if(model != null)
            {
                model.RefreshData();
            }
        }
    }
}
