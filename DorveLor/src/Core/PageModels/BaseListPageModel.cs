/*
 * Base page model for list screens. Its constructor resolves the shell, database, web API,
 * credential, sync and selected-user services from the FreshMvvm container. Each appearance, and
 * each return from a child page, reloads the list through LoadDataAsync, which raises Loading
 * around the reload so the view can show LoadingText. The count the load returns decides NoItems.
 * Subclasses customise loading, adding and item taps by overriding the virtual hooks, which run as
 * a Setup hook that calls a Default hook.
 */
using System;
using System.Threading.Tasks;
using Torretec.Common.FormBuilder.PageModels;
using Torretec.Interfaces;
using Torretec.Common.Sync;
using System.Windows.Input;
using FreshMvvm;
using Xamarin.Forms;
using SQLite;
using DorveLor.Providers.Interfaces;

namespace DorveLor.Core.PageModels
{
    public class BaseListPageModel : MultipleBuilderPageModel
    {

        /// <summary>
        /// Resolved once in the constructor; the back and menu commands below use it to drive
        /// navigation.
        /// </summary>
        public IShellMasterDetailContainer Shell;
        public IRepoService<SQLite.SQLiteAsyncConnection> Database;
        public IWebApiComms WebApiComms;
        public ICredentialService CredentialService;


        /// <summary>
        /// Backing field; the setter skips equal values, so bindings are notified only when the
        /// provider actually changes.
        /// </summary>
        private ISyncDataProvider<SyncAction> syncDataProvider;
        public ISyncDataProvider<SyncAction> SyncDataProvider
        {
            get { return syncDataProvider; }
            set
            {
                if (object.Equals(SyncDataProvider, value))
                    return;

                syncDataProvider = value;
                RaisePropertyChanged("SyncDataProvider");
            }
        }


        private ISelectedUser selectedUser;
        public ISelectedUser SelectedUser
        {
            get { return selectedUser; }
            set
            {
                if (object.Equals(selectedUser, value))
                    return;

                selectedUser = value;
                RaisePropertyChanged("SelectedUser");
            }
        }
        /// <summary>
        /// Every service here must be registered in the container before any subclass is
        /// constructed, because all six are resolved eagerly in this constructor.
        /// </summary>
        public BaseListPageModel() : base()
        {
            Shell = FreshIOC.Container.Resolve<IShellMasterDetailContainer>();
            Database = FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();
            WebApiComms = FreshIOC.Container.Resolve<IWebApiComms>();
            CredentialService = FreshIOC.Container.Resolve<ICredentialService>();
            SyncDataProvider = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<Torretec.Common.Sync.SyncAction>>();
            SelectedUser = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<ISelectedUser>();
        }

        #region Loading

        bool loading;
        public bool Loading
        {
            get { return loading; }
            set
            {
                if (loading == value)
                    return;

                loading = value;
                RaisePropertyChanged("Loading");
            }
        }

        /// <summary>
        /// Shown while Loading is true; the ordinal check below means setting the same text again
        /// raises no notification.
        /// </summary>
        string loadingText = "Please wait...";
        public string LoadingText
        {
            get { return loadingText; }
            set
            {
                if (string.Equals(loadingText, value, StringComparison.Ordinal))
                    return;

                loadingText = value;
                RaisePropertyChanged("LoadingText");
            }
        }

        #endregion

        #region LoadData

        /// <summary>
        /// Starts the load on a new task without awaiting it and returns true straight away, so the
        /// result says nothing about whether loading finished or succeeded.
        /// </summary>
        public bool LoadData(object currentItem = null)
        {
            Task.Factory.StartNew(async () =>
            {
                await LoadDataAsync(currentItem);
            });
            return true;
        }

        /// <summary>
        /// Default hook reporting zero items, which makes LoadDataAsync set NoItems to true;
        /// subclasses override this or SetupLoadCustomDataAsync to return the real count.
        /// </summary>
        public virtual async Task<int> DefaultLoadCustomDataAsync(object currentItem = null)
        {
            return await Task.FromResult(0);
        }

        /// <summary>
        /// LoadDataAsync calls this hook; by default it defers to DefaultLoadCustomDataAsync, so
        /// overriding either one changes what is loaded.
        /// </summary>
        public virtual async Task<int> SetupLoadCustomDataAsync(object currentItem = null)
        {
            return await DefaultLoadCustomDataAsync(currentItem);
        }

        /// <summary>
        /// Runs on every appearance and on return from a child page, so overrides should reload in
        /// place rather than append. If loading throws, Loading is cleared and the exception propagates.
        /// </summary>
        public async Task<bool> LoadDataAsync(object currentItem = null)
        {
            Loading = true;
            try
            {
                // currentItem is passed on so overrides can load data for that item.
                var count = await SetupLoadCustomDataAsync(currentItem);
                // For example, an override returning 3 gives NoItems false, while the default 0
                // gives NoItems true.
                NoItems = count == 0;
            }
            finally
            {
                Loading = false;
            }
            return true;
        }

        /// <summary>
        /// Base handling runs first, then the list reloads with no current item, whatever data the
        /// child page returned.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            await LoadDataAsync();
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            await LoadDataAsync();
        }

        #endregion

        #region CRUD Methods
        public Command AddNewItemCommand
        {
            get
            {
                // Each read of the property builds a new Command whose execution runs the add-new
                // hook chain.
                return new Command(
                async () =>
                {
                    await SetupCustomAddNew();
                });
            }
        }

        public Command OpenContextMenuCommand
        {
            get
            {
                // The command parameter is the tapped item and is handed unchanged to the
                // click-action hooks.
                return new Command(
                async (object item) =>
                {
                    await SetupCustomClickActions(item);
                });
            }
        }

        public virtual async Task DefaultCustomAddNew()
        {
        }

        public virtual async Task DefaultClickActions(object itemm)
        {
        }

        /// <summary>
        /// Override to replace add behaviour; by default this calls DefaultCustomAddNew, whose body
        /// is empty.
        /// </summary>
        public virtual async Task SetupCustomAddNew()
        {
            await DefaultCustomAddNew();
        }

        public virtual async Task SetupCustomClickActions(object itemm)
        {
            await DefaultClickActions(itemm);
        }

        /// <summary>
        /// Follows the same path as OpenContextMenuCommand for callers that have an item but no
        /// command binding.
        /// </summary>
        public virtual async void ShowActions(object item)
        {
            await SetupCustomClickActions(item);
        }
        #endregion

        public virtual ICommand BackButtonTappedCommand
        {
            get
            {
                return new Command(() =>
                {
                    Shell.TriggerBackButtonPressed();
                });
            }
        }

        public virtual ICommand MenuTappedCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Presenting the master-detail menu is marshalled onto the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Shell.PresentMasterDetailContainer();
                    });
                });
            }
        }
    }
}
