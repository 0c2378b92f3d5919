using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    /// <summary>
    /// Shows SignInPageModel's sign-in, register, forgot- and change-password views, one at a time.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPage : ContentPage
    {
        public SignInPage()
        {
            InitializeComponent();
        }
    }
}
