/*
 * A Xamarin.Forms page that loads its compiled XAML layout and exposes a string collection,
 * raising a change notification only when a different collection instance is assigned.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePaymentMethodsPage : ContentPage
    {
        public ProfilePaymentMethodsPage()
        {
            InitializeComponent();
        }

        private ObservableCollection<string> items;

        public ObservableCollection<string> Items
        {
            get => items;
            set
            {
                // ObservableCollection has no equality override, so this is a reference check:
                // reassigning the same instance, or null twice, raises nothing.
                if (Equals(Items, value)) return;

                items = value;
                // With no argument, the caller's member name, "Items", is reported.
                OnPropertyChanged();
            }
        }
    }
}
