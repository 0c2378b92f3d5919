/*
 * Defines a popup page whose constructor builds its XAML controls, then takes a web API client and
 * a SQLite-backed repository from the FreshTinyIoC container and keeps both in read-only fields.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using FreshTinyIoC;
using Torretec.Interfaces;
using SQLite;

namespace DorveLor.Core.Views.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParticipantSearchPopup : PopupPage
    {
        readonly IWebApiComms _webApi;
        readonly IRepoService<SQLiteAsyncConnection> _repo;
        public ParticipantSearchPopup()
        {
            InitializeComponent();
            // Both services are resolved once here, so they need to be registered in the container
            // before this popup is constructed.
            _webApi = FreshTinyIoCContainer.Current.Resolve<IWebApiComms>();
            _repo = FreshTinyIoCContainer.Current.Resolve<IRepoService<SQLiteAsyncConnection>>();
        }
    }
}
