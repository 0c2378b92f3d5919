/*
 * Backs an About screen. When the view appears, it hands the shell's page metadata to the wrapping
 * page's bottom bar. Its three commands each push a WebViewPageModel that shows a web page. The
 * terms and privacy pages are addressed relative to the configured services API base, and the
 * how-it-works page uses a fixed address.
 */
using DorveLor.Core.Models;
using Torretec.Common;
using Torretec.Common.Models;
using Torretec.Interfaces;
using Plugin.Media.Abstractions;

using Rg.Plugins.Popup.Extensions;

using SQLite;

using System;
using System.IO;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.PageModels
{
    class AboutPageModel : FreshMvvm.FreshBasePageModel
    {
        private IShellMasterDetailContainer _shell;
        private IRepoService<SQLiteAsyncConnection> _repo;
        private IWebApiComms _webApi;
        private ICredentialService _cred;
        private IAudioService _audio;
        private IFileProvider _fileProvider;
        private IMobileHelper _mobileHelper;

        /// <summary>
        /// Services arrive by constructor injection and are only stored here.
        /// </summary>
        public AboutPageModel(IShellMasterDetailContainer shell, IRepoService<SQLiteAsyncConnection> repo, IWebApiComms webApi, ICredentialService cred,
                                IAudioService audio, IFileProvider fileProvider, IMobileHelper mobileHelper)
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cred = cred;
            _audio = audio;
            _fileProvider = fileProvider;
            _mobileHelper = mobileHelper;
        }
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            ((Navigation.CustomPages.CustomWrappingPage)CurrentPage).BottomBarNav = _shell.GetPageMetaData();
        }
        public Xamarin.Forms.Command TermsAndConditionsCommand
        {
            // Each read of the property builds a new Command rather than returning a shared
            // instance.
            get => new Xamarin.Forms.Command(async () =>
            {
                // Path.Combine joins the configured base with the file name, so the target follows
                // whichever services API is configured.
                await CoreMethods.PushPageModel<WebViewPageModel>(Path.Combine(TokenClientService.Configuration.ServicesApi, "termsAndConditions.html"), true, true);
            });
        }
        public Xamarin.Forms.Command PrivacyCommand
        {
            get => new Xamarin.Forms.Command(async () =>
            {

                await CoreMethods.PushPageModel<WebViewPageModel>(Path.Combine(TokenClientService.Configuration.ServicesApi, "privacyPolicy.html"), true, true);
            });
        }
        /// <summary>
        /// This is typed as ICommand, unlike the two above, but it is still backed by a new
        /// Xamarin.Forms Command on every read.
        /// </summary>
        public ICommand HowItWorksCommand
        {
            get => new Xamarin.Forms.Command(async () =>
            {
                await CoreMethods.PushPageModel<WebViewPageModel>("https://clinic-portal.example/how-it-works/", true, true);
            });
        }
    }
}
