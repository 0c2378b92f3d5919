/*
 * Page code-behind that sizes the barcode viewer, anchors the popup to the page, and runs the
 * tapped list item's command.
 */
using Repository.Models.ViewModels;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Common;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpPatientHomePage : ContentPage
    {
        public SpPatientHomePage()
        {
            InitializeComponent();
          
            barcodeViewer.BarcodeOptions = new EncodingOptions()
             {
                 Height = 300,
                 Width = 300,
             };

            // Anchors the popup's placement to this page.
            popup.PlacementTarget = this;
            
        }
        private void RadListView_ItemTapped(object sender, ItemTapEventArgs e)
        {

            // Taps on null or non-HomeItem items are ignored; otherwise the item's command runs
            // with a null parameter, if one is set.
            HomeItem item = e.Item as HomeItem;
            if (item == null)
                return;
            if (item != null)
                item.Command?.Execute(null);

        }
    }
}
