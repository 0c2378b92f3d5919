/*
 * Code-behind for a page that derives from CustomWrappingPage and, when constructed, loads its
 * XAML layout, which is compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveLor.Core.Navigation.CustomPages;
using FreshMvvm;
using DorveLor.Core.PageModels;
using Torretec.Common.Formbuiler.CustomControls;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DigitalCabinetDetailPage : CustomWrappingPage
    {
        public DigitalCabinetDetailPage()
        {
            // Builds the elements declared in the matching XAML; without this call they are never
            // created.
            InitializeComponent();
        }
    }
}
