/*
 * Xamarin.Forms view whose voice note list drops each selection as soon as it is made, so no row
 * stays selected.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.DigitalCabinet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaPartial : ContentView
    {
        public MediaPartial()
        {
            InitializeComponent();

            VoiceNoteListView.ItemSelected += FileListView_ItemSelected;
        }

        private void FileListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped and selected again.
            VoiceNoteListView.SelectedItem = null;
        }
    }
}
