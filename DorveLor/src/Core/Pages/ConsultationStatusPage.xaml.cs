/*
 * Code-behind of the consultation status page, whose constructor only loads its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsultationStatusPage : ContentPage
    {
        public ConsultationStatusPage()
        {
            InitializeComponent();
        }
    }
}
