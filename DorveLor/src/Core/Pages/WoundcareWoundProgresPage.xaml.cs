/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WoundcareWoundProgresPage : ContentPage
    {
        public WoundcareWoundProgresPage()
        {
            // Builds the controls declared in the paired XAML.
            InitializeComponent();

        }
    }
}
