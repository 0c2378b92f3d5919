/*
 * Code-behind for a list view cell whose layout comes from compiled XAML; the constructor only
 * loads that markup.
 */
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.CustomCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutgoingViewCell : ViewCell
    {
        public OutgoingViewCell()
        {
            InitializeComponent();
        }
    }
}
