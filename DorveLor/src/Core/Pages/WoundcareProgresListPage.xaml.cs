/*
 * Code-behind for WoundcareProgresListPage; its constructor only loads the compiled XAML, so the
 * page's content comes from its markup.
 */
using FreshMvvm;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WoundcareProgresListPage : ContentPage
    {
        public WoundcareProgresListPage()
        {
            InitializeComponent();
        }
    }
}
