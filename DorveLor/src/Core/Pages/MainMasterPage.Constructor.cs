/*
 * Builds the page's XAML-defined content on creation, with the markup compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveLor.Core;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMasterPage : ContentPage
    {
        public MainMasterPage()
        {
            // Named XAML elements stay null until this call loads them.
            InitializeComponent();
        }
    }
}
