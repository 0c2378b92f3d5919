/*
 * Xamarin.Forms page whose layout is compiled from its XAML at build time.
 */
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsultationBatchTypeListPage : ContentPage
    {
        public ConsultationBatchTypeListPage()
        {
            // Builds the page's controls from that XAML; named elements stay unset until this
            // runs.
            InitializeComponent();
        }
    }
}
