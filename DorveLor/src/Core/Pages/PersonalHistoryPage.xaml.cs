/*
 * A Xamarin.Forms page whose layout comes from its XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalHistoryPage : ContentPage
    {
        public PersonalHistoryPage()
        {
            // Builds the controls defined in XAML; named elements stay null until this call runs.
            InitializeComponent();
        }

        private void PersonalHistoryList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }
    }
}
