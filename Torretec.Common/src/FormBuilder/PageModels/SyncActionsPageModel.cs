/*
 * Shows the sync actions not yet processed, in the order they run. The user can run them, send the
 * list to support or, in debug mode, delete the queue. LoadItems is the one place Items is
 * rebuilt, and every command that changes the store calls it afterward so the list and its count
 * text stay current. Sync progress arrives over MessagingCenter.
 */
namespace Torretec.Common.FormBuilder.PageModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    using Acr.UserDialogs;

    using FreshMvvm;

    using SQLite;

    using Torretec.Common.Models;
    using Torretec.Common.Sync;
    using Torretec.Interfaces;

    using Xamarin.Essentials;
    using Xamarin.Forms;

    /// <summary>
    /// Lists the sync actions still waiting to run, runs them on request (Sync Now), reports them
    /// to support, and in debug mode clears the queue.
    /// </summary>
    public class SyncActionsPageModel : FreshBasePageModel
    {
        private readonly IRepoService<SQLiteAsyncConnection> _repo;
        private readonly ISyncDataProvider<SyncAction> _sync;
        private readonly IWebApiComms _comms;
        private readonly ICredentialService _creds;

        /// <summary>
        /// The container supplies these through FreshMvvm's constructor injection.
        /// </summary>
        public SyncActionsPageModel(IRepoService<SQLiteAsyncConnection> repo, ISyncDataProvider<SyncAction> sync, IWebApiComms comms, ICredentialService creds)
        {
            _repo = repo;
            _sync = sync;
            _comms = comms;
            _creds = creds;
        }

        public string PageTitle => "Sync actions";
        public string NoItemsText => "Nothing is waiting to sync";
        public string NoItemsTextDetail => "All changes have been sent to the server.";

        public ObservableCollection<SyncAction> Items { get; set; } = new ObservableCollection<SyncAction>();
        public bool NoItems => Items.Count == 0;
        public string ItemCountString => $"{Items.Count} item(s) waiting to sync";
        public double ProgressPerc { get; set; }
        public bool InternetNotAvailable { get; set; }
        /// <summary>
        /// True only when the comms service is a WebApiCommsService in debug mode; any other
        /// implementation gives false.
        /// </summary>
        public bool DebugMode => (_comms as WebApiCommsService)?.DebugMode ?? false;

        public override async void Init(object initData)
        {
            base.Init(initData);
            // Listens for "Trigger" messages sent with a string sender. Perc is a percentage, so
            // 45 becomes 0.45 for a progress bar.
            MessagingCenter.Subscribe<string, SyncActionProgress>(this, "Trigger", (s, progress) =>
            {
                ProgressPerc = progress.Perc / 100.0;
                RaisePropertyChanged(nameof(ProgressPerc));
            });
            await LoadItems();
        }

        private async System.Threading.Tasks.Task LoadItems()
        {
            // The query keeps unprocessed rows only. The list is then re-sorted in memory by
            // Priority and then DateAdded, so among equal priorities the earliest added comes
            // first.
            var items = await _repo.Database.Table<SyncAction>().Where(o => o.Processed == false).OrderBy(o => o.Priority).ToListAsync();
            Items = new ObservableCollection<SyncAction>(items.OrderBy(o => o.Priority).ThenBy(o => o.DateAdded));
            // Items is replaced rather than changed, and NoItems and ItemCountString are computed
            // from it, so all three are raised.
            RaisePropertyChanged(nameof(Items));
            RaisePropertyChanged(nameof(NoItems));
            RaisePropertyChanged(nameof(ItemCountString));
        }

        public ICommand SyncCommand => new Command(async () =>
        {
            // Without internet access the flag is shown and nothing is sent. Otherwise the current
            // items are passed as a list, and the list is reloaded afterward so processed rows
            // drop out.
            InternetNotAvailable = Connectivity.NetworkAccess != NetworkAccess.Internet;
            RaisePropertyChanged(nameof(InternetNotAvailable));
            if (InternetNotAvailable)
                return;
            await _sync.SyncData(Items.ToList());
            await LoadItems();
        });

        public ICommand DeleteAllCommand => new Command(async () =>
        {
            if (!await UserDialogs.Instance.ConfirmAsync("Remove every sync action from this device?", "Clear", "Clear", "Cancel"))
                return;
            // Removes every SyncAction row, processed or not, once the user confirms.
            await _repo.Database.DeleteAllAsync<SyncAction>();
            await LoadItems();
        });

        public ICommand ReportSyncCommand => new Command(async () =>
        {
            var sent = await _comms.SendUserDebugRequest(new UserDebugRequest
            {
                Id = Guid.NewGuid(),
                Datas = Items.ToList(),
                Datestamp = DateTime.Now,
                RequestDate = DateTime.Now,
                SqlQuery = "Outstanding sync actions",
                SqlParams = "Outstanding sync actions",
                TableType = nameof(SyncAction),
                UserId = _creds.UserId
            });
            // The toast reflects the bool that SendUserDebugRequest returns.
            UserDialogs.Instance.Toast(sent ? "Sent to the developer" : "Could not send the report");
        });
    }
}
