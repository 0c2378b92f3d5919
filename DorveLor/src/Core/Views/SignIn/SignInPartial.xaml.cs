/*
 * Scrollable view whose content is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.SignIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPartial : ScrollView
    {
        public SignInPartial()
        {
            // Builds the XAML-declared child elements; named children are unset before this runs.
            InitializeComponent();
        }
    }
}
