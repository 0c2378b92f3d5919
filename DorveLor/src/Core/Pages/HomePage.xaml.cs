/*
 * Sets up the home page's barcode viewer and popup, and runs the command of whichever home item is
 * tapped.
 */
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();
            barcodeViewer.BarcodeOptions = new ZXing.Common.EncodingOptions { Width = 300, Height = 300 };
            this.popup.PlacementTarget = this;
        }

        private void RadListView_ItemTapped(object sender, ItemTapEventArgs e)
        {
            // Taps on items that are not a HomeItem, or that have no Command, do nothing; the
            // command always gets a null parameter.
            if (e.Item is Repository.Models.ViewModels.HomeItem item) item.Command?.Execute(null);
        }
    }
}
