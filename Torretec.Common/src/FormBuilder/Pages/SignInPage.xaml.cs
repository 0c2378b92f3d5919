/*
 * Xamarin.Forms page that loads its XAML layout and hides the navigation bar.
 */
using Xamarin.Forms;

namespace Torretec.Common.FormBuilder.Pages
{
    public partial class SignInPage : ContentPage
    {
        public SignInPage()
        {
            InitializeComponent();

            // Takes effect only when a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
