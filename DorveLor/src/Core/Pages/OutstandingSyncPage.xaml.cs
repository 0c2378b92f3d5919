/*
 * Code-behind for a XAML page derived from CustomWrappingPage whose only work is loading its
 * markup.
 */
using DorveLor.Core.Navigation.CustomPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutstandingSyncPage : CustomWrappingPage
    {
        public OutstandingSyncPage()
        {
            // Builds the controls declared in the page's compiled XAML.
            InitializeComponent ();
        }
    }
}
