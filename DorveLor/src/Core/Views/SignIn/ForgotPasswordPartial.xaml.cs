/*
 * Code-behind for a scrolling view whose content is defined in compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.SignIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public partial class ForgotPasswordPartial : ScrollView
    {
        public ForgotPasswordPartial()
        {
            // Builds the child elements from the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
