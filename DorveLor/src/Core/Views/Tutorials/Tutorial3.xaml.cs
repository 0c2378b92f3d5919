/*
 * Tutorial view: a Grid laid out by compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.Tutorials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tutorial3 : Grid
    {
        public Tutorial3()
        {
            // Builds the children declared in the XAML markup.
            InitializeComponent();
        }
    }
}
