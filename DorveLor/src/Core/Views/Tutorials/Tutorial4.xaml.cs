/*
 * Tutorial view: a Grid whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.Tutorials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tutorial4 : Grid
    {
        public Tutorial4()
        {
            // Creates this Grid's XAML-declared children.
            InitializeComponent();
        }
    }
}
