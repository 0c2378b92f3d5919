/*
 * Xamarin.Forms page whose XAML layout is compiled at build time and loaded on construction.
 */
using Torretec.Common.Formbuiler.CustomControls.Material;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SambaSettingsPage : ContentPage
    {
        public SambaSettingsPage()
        {
            // Loads the XAML-declared controls; it must run before they are used.
            InitializeComponent();
        }
    }
}
