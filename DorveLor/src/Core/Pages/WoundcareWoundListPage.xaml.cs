/*
 * Code-behind for a XAML page whose compiled markup is loaded by the constructor.
 */
using FFImageLoading.Transformations;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WoundcareWoundListPage : ContentPage
    {
        public WoundcareWoundListPage()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
