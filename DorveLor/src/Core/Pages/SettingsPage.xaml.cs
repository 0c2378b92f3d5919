/*
 * Backs a Xamarin.Forms content page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {

            // Named XAML controls exist only after this call returns.
            InitializeComponent();
        }
    }
}
