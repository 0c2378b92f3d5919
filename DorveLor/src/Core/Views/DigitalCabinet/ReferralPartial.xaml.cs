/*
 * Builds this view from compiled XAML and clears the list's selection after each pick, so no row
 * stays selected.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.DigitalCabinet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferralPartial : ContentView
    {
        public ReferralPartial()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates VideoListView.
            VideoListView.ItemSelected += FileListView_ItemSelected;
        }

        void FileListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing fires ItemSelected once more with null, and setting null again changes
            // nothing, so the calls stop there.
            VideoListView.SelectedItem = null;
        }
    }
}
