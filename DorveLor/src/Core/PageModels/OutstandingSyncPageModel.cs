/*
 * Backs the screen shown while startup sync items are still outstanding. It reports how many
 * unprocessed initial-sync actions remain, shows whether the device has internet and can reach the
 * services API, and lets the user retry the sync. Connectivity status is checked once at
 * construction and again on every connectivity change event. Init fills in the count only for the
 * blocking_sync_items block type. RetryCommand pushes the pending actions through the sync
 * provider and recounts them; once none remain, it asks the shell's menu page model to show its
 * reload popup.
 */
using DorveLor.Core.Navigation.Containers;
using Torretec.Common;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Plugin.Connectivity;
using Repository;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{

    public class OutstandingSyncPageModel : FreshMvvm.FreshBasePageModel
    {
        #region Private Fields
        IShellMasterDetailContainer _shell;
        IWebApiComms _api;
        IRepoService<SQLiteAsyncConnection> _repo;
        ICredentialService _cred;
        IPeachPayment _peachPayment;
        ISyncDataProvider<SyncAction> _sync;
        private string _checkOutId;
        #endregion
        #region Constructors

        /// <summary>
        /// The first CheckAccess call is not awaited, so ConnectionStatus is filled in whenever the
        /// reachability probe finishes, possibly after the constructor returns.
        /// </summary>
        public OutstandingSyncPageModel(IShellMasterDetailContainer shell, IWebApiComms api, IRepoService<SQLiteAsyncConnection> repo, ICredentialService cred, IPeachPayment peachPayment, ISyncDataProvider<SyncAction> sync)
        {
            _shell = shell;
            _api = api;
            _repo = repo;
            _cred = cred;
            _peachPayment = peachPayment;
            _sync = sync;

            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            CheckAccess();
        }

        private void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            CheckAccess();
        }

        async Task CheckAccess()
        {
            var internet = CrossConnectivity.Current.IsConnected;
            // Probes the configured ServicesApi host on port 80 with a 5000 ms timeout, separately
            // from the plain IsConnected flag above.
            var apiAccess = await CrossConnectivity.Current.IsRemoteReachable(Torretec.Common.TokenClientService.Configuration.ServicesApi, 80, 5000);


            // Example: connected, but the probe fails, gives "Internet available with API NOT
            // reachable.".
            ConnectionStatus = $"Internet {(internet ? "available" : "NOT available.")} with API {(apiAccess ? "reachable" : "NOT reachable.")}";

        }


        #endregion

        #region Base Method Overrides

        public override async void Init(object initData)
        {
            base.Init(initData);
            switch (initData)
            {
                // Any other init data leaves BlockingText and OutstandingCount unset.
                case AppBlockType type when type == AppBlockType.blocking_sync_items:

                    {
                        var allSyncActions = _repo.Database.Table<SyncAction>();
                        // Counts only SyncAction rows in the InitialSync grouping that are not yet
                        // Processed; RetryCommand uses the same filter.
                        OutstandingCount = $"{await allSyncActions.Where(o => o.GroupingId == Bootstrap.Constants.Constants.CustomSyncActions.InitialSync && !o.Processed).CountAsync()} outstanding item(s)";


                        BlockingText = $"The application could not download all the required config data to be able to start";

                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Public Properties
        string _blockingText;
        /// <summary>
        /// The string setters compare ordinally and skip both the assignment and the
        /// PropertyChanged notification when the value is unchanged.
        /// </summary>
        public string BlockingText
        {
            get => _blockingText;
            set
            {
                if (String.Equals(_blockingText, value, StringComparison.Ordinal))
                    return;

                _blockingText = value;
                RaisePropertyChanged(nameof(BlockingText));
            }
        }

        string _outstandingCount;

        public string OutstandingCount
        {
            get => _outstandingCount;
            set
            {
                if (string.Equals(_outstandingCount, value, StringComparison.Ordinal))
                    return;
                _outstandingCount = value;
                RaisePropertyChanged(nameof(OutstandingCount));
            }
        }

        bool _loading;
        public bool Loading
        {
            get => _loading;
            set
            {
                if (_loading == value)
                    return;
                _loading = value;
                RaisePropertyChanged(nameof(Loading));
            }
        }

        string _connectionStatus;
        public string ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                if (string.Equals(_connectionStatus, value, StringComparison.Ordinal))
                    return;
                _connectionStatus = value;
                RaisePropertyChanged(nameof(ConnectionStatus));
            }
        }

        /// <summary>
        /// Loading stays true for the whole sync-and-recount, so the view can show progress.
        /// </summary>
        public ICommand RetryCommand => new Command(async () =>
        {
            Loading = true;
            int count;
            try
            {
                // The pending list is read fresh from the database before each sync and counted
                // again afterwards, so the displayed number reflects the rows still unprocessed
                // after the sync.
                await _sync.SyncData(await _repo.Database.Table<SyncAction>().Where(o => o.GroupingId == Bootstrap.Constants.Constants.CustomSyncActions.InitialSync && !o.Processed).ToListAsync());
                count = await _repo.Database.Table<SyncAction>().Where(o => o.GroupingId == Bootstrap.Constants.Constants.CustomSyncActions.InitialSync && !o.Processed).CountAsync();

                OutstandingCount = $"{count} outstanding item(s)";
            }
            catch (Exception)
            {
                // On any failure the count text keeps its previous value and the zero-count check
                // below is skipped.
                return;
            }
            finally
            {
                // Cleared whether or not SyncData throws, so the user can retry.
                Loading = false;
            }

            // Reaching zero means the initial sync is complete, so the reload popup is triggered.
            // This relies on the shell being the concrete ShellMasterDetailContainer whose menu
            // page is bound to a MainMasterPageModel.
            if (count == 0)
                await ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).TriggerReloadAppPopup(true);
        });
        #endregion
    }
}
