/*
 * A content view whose photo list drops each selection as soon as it is made, so a tapped row does
 * not stay highlighted.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.DigitalCabinet
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class PrescriptionPartial : ContentView
    {
        public PrescriptionPartial()
        {
            InitializeComponent();
            // PhotoListView only exists after InitializeComponent, so the handler must be attached
            // here.
            PhotoListView.ItemSelected += FileListView_ItemSelected;
        }

        private void FileListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            PhotoListView.SelectedItem = null;
        }

        private void View_Picture(object sender, EventArgs e)
        {

        }
    }
}
