/*
 * Code-behind for a scrollable view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.SignIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPartial : ScrollView
    {
        public ChangePasswordPartial()
        {
            // Builds the XAML-declared children; any named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
