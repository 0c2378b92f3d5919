/*
 * Shows a list of surveys and clears the list's selection two seconds after an item is chosen.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileSurveysListPage : ContentPage
    {
        public ProfileSurveysListPage()
        {
            InitializeComponent();
            SurveyListView.ItemSelected += SurveyListView_ItemSelected;
        }

        async void SurveyListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Keeps the chosen row highlighted for two seconds before the selection is cleared.
            await Task.Delay(2000);
            SurveyListView.SelectedItem = null;
        }
    }
}
