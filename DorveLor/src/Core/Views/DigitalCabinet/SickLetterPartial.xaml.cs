/*
 * Builds the view's XAML layout and clears the file list's selection whenever an item is picked,
 * so no row stays selected.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.DigitalCabinet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SickLetterPartial : ContentView
    {
        public SickLetterPartial()
        {
            InitializeComponent();
            // Subscribe only after InitializeComponent, which creates FileListView from the XAML.
            FileListView.ItemSelected += FileListView_ItemSelected;
        }

        /// <summary>
        /// Setting null raises ItemSelected again with a null item, which sets null once more and
        /// stops.
        /// </summary>
        private void FileListView_ItemSelected(object sender, SelectedItemChangedEventArgs e) => FileListView.SelectedItem = null;
    }
}
