/*
 * Xamarin.Forms page whose content comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParticipantListPage : ContentPage
    {
        public ParticipantListPage()
        {
            // Creates the XAML-declared controls; none exist before this call.
            InitializeComponent();
        }
    }
}
