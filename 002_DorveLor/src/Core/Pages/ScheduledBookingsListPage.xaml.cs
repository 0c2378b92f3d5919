using System;
using System.Linq;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveLor.Core.PageModels;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduledBookingsListPage : ContentPage
    {
        public ScheduledBookingsListPage()
        {
            InitializeComponent();
        }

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
