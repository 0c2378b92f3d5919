/*
 * Loads the questionnaire page from its compiled XAML and, two seconds after a row in the medical
 * history list is selected, clears that selection.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileQuestionnairePage : ContentPage
    {
        public ProfileQuestionnairePage()
        {
            // This must run first, so that MedicalHistoryListView exists before the handler is
            // attached to it.
            InitializeComponent();


            // Set the MedicalHistoryListView_ItemSelected method to respond to the ItemSelected event.
            MedicalHistoryListView.ItemSelected += MedicalHistoryListView_ItemSelected;
        }

        private async void MedicalHistoryListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            // The row stays highlighted for this two-second delay before it is deselected.
            await Task.Delay(2000);
            MedicalHistoryListView.SelectedItem = null;

        }
    }
}
