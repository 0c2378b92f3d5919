/*
 * Code-behind for a content page whose view is declared in XAML and compiled ahead of time.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.FormBuilder.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryPhotoPage : ContentPage
    {
        public GalleryPhotoPage()
        {
            // Builds the controls declared in the paired XAML markup; named elements are usable
            // only after this call.
            InitializeComponent();
        }

        private void Lv_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

    }
}
