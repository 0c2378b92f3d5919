/*
 * Xamarin.Forms page backed by XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientListPage : ContentPage
    {
        public PatientListPage()
        {
            // Builds the XAML-declared view tree.
            InitializeComponent();
        }
    }
}
