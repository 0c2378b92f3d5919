/*
 * Stack layout whose content comes from its paired XAML file, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.Tutorials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tutorial1 : StackLayout
    {
        public Tutorial1()
        {
            // Builds the XAML-declared children; without it the layout stays empty.
            InitializeComponent();
        }
    }
}
