/*
 * Code-behind for the messages page that loads its compiled XAML, keeps the FreshMvvm page model
 * and asks it to refresh on appearing.
 */
using FreshMvvm;
using DorveLor.Core.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagesPage : ContentPage
    {
        private MessagesPageModel _Model;

        public MessagesPage()
        {
            InitializeComponent();

            _Model = this.GetModel<MessagesPageModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Skips the refresh once the shared global message list holds items.
            if (CyvovanGlobals.Current.Messages.Count == 0)
                _Model.RefreshAsync();
        }
    }
}
