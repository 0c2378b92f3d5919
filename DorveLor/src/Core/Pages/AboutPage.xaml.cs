/*
 * Code-behind for a XAML page built on CustomWrappingPage. Its compiled markup is loaded by
 * InitializeComponent when the page is constructed.
 */
using DorveLor.Core.Pages;
using DorveLor.Core.Navigation.CustomPages;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : CustomWrappingPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }
    }
}
