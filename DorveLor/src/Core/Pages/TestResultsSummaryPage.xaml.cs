/*
 * Code-behind for a Xamarin.Forms page whose XAML markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestResultsSummaryPage : Xamarin.Forms.ContentPage
    {
        public TestResultsSummaryPage()
        {
            // Builds the controls declared in XAML; code using them must come after this.
            InitializeComponent();
        }
    }
}
