/*
 * Xamarin.Forms page whose constructor loads its compiled XAML and which exposes a bindable string
 * collection.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Net.Http;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileConsultationsPage : ContentPage
    {
        private ObservableCollection<string> items;
        /// <summary>
        /// Assigning the same collection again returns early, so bindings are notified only when a
        /// different collection is set.
        /// </summary>
        public ObservableCollection<string> Items { get => items; set { if (Equals(Items, value)) return; items = value; OnPropertyChanged(); } }
        public ProfileConsultationsPage()
        {
            InitializeComponent();
        }
    }
}
