/*
 * Code-behind for a XAML-compiled page derived from CustomWrappingPage, whose constructor only
 * loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveLor.Core.Navigation.CustomPages;
using ButtonCircle.FormsPlugin.Abstractions;
using DorveLor.Core.Views.DigitalCabinet;
using Torretec.Common.FormBuilder.CustomControls;
using DorveLor.Core.Controls;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DigitalCabinetPage : CustomWrappingPage
    {
        public DigitalCabinetPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
