/*
 * Lists the participants linked to the selected consultation batch, searches the server for more
 * people to link, and captures or shows each participant's group-session signature. Typing in the
 * search bar is debounced into SearchCommand, which asks the server for a result count and the
 * first page; the Telerik load-on-demand collection then pulls further pages using the same
 * CurrentListPage, PageCount and count fields. Picking a result stores a link sync action and
 * pushes it through the sync provider, and page appearance or a successful link sync reloads the
 * linked list under a semaphore. A saved signature is filed as a chain of digital-cabinet rows and
 * written as a questionnaire answer, and older signature documents for that answer are deleted.
 */
using Acr.UserDialogs;
using FreshMvvm;
using Torretec.Interfaces;
using Repository;
using static Repository.Constants;
using Repository.Models;
using Repository.Models.ViewModels;
using Rg.Plugins.Popup.Extensions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using DorveLor.Core.Controls;
using DorveLor.Core.Helpers;
using DorveLor.Core.Models;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.Views.Popup;
using DorveLor.Providers.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.Pages;
using Torretec.Common.Helpers;
using Torretec.Common.Sync;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// The paging state (CurrentListPage, PageCount, the count fields, LoadItemBuffer and LazyLoad)
    /// is changed both by SearchOnline and by the load-on-demand callback built in the constructor,
    /// so any change to the page arithmetic must be made in both places.
    /// </summary>
    public class ParticipantListPageModel : FreshBasePageModel
    {
        IShellMasterDetailContainer _shell;
        IRepoService<SQLiteAsyncConnection> _repo;
        IWebApiComms _webApi;
        ICredentialService _cred;
        ISelectedUser _selectedUser;
        ISyncDataProvider<SyncAction> _sync;
        /// <summary>
        /// Static, so every instance shares one field, and each constructor call assigns a new
        /// one-slot semaphore to it. GetBatchParticipants waits on it so that reloads from page
        /// appearance, sync events and signature saves run one at a time.
        /// </summary>
        private static SemaphoreSlim _loadParticipantsSemaphore;

        public ParticipantListPageModel(IShellMasterDetailContainer shell,
            IRepoService<SQLiteAsyncConnection> repo,
           IWebApiComms webApi, ICredentialService cred, ISelectedUser selectedUser, ISyncDataProvider<SyncAction> sync) : base()
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cred = cred;
            _selectedUser = selectedUser;
            _sync = sync;
            _loadParticipantsSemaphore = new SemaphoreSlim(1, 1);

            // The collection calls this delegate when the list needs more items. The delegate
            // returns the next page of online results, or null when there is nothing more to load.
            // Trace with 25 online results, none offline, 10 per page, starting from page 0 after
            // a search: call 1 moves to page 1, buffer 10, lazy on; call 2 moves to page 2, buffer
            // 20, lazy on; call 3 moves to page 3, buffer 26, lazy off; call 4 fails the test
            // below and returns null.
            Participants = new ListViewLoadOnDemandCollection(cancelationToken =>
            {
                // Keeps loading only while the online total is greater than the number of rows
                // covered by the pages counted so far.
                if (TotalOnlinePatientCount > PageCount * CurrentListPage)
                {
                    var marketList = new List<VMPatient>();
                    try
                    {

                        // The page number goes up before the request, so LoadPatients computes
                        // StartCount from the new page. Page 1 with a page size of 10 asks for
                        // rows from offset 10.
                        CurrentListPage++;
                        // This test uses TotalPatientCount, which adds the offline count, while
                        // the outer test uses only the online count.
                        if (TotalPatientCount > (PageCount * CurrentListPage))
                        {
                            // The ternary repeats the if test, so this branch always gives
                            // PageCount × CurrentListPage. For example, page 2 with size 10 gives
                            // 20.
                            LoadItemBuffer = TotalPatientCount > (PageCount * CurrentListPage) ? (PageCount * (CurrentListPage)) : TotalPatientCount + 1;
                            LazyLoad = true;
                        }
                        else
                        {
                            // Here the test is false, so the buffer becomes TotalPatientCount + 1
                            // (25 results give 26), and lazy loading is switched off.
                            LoadItemBuffer = TotalPatientCount > (PageCount * CurrentListPage) ? (PageCount * (CurrentListPage)) : TotalPatientCount + 1;
                            LazyLoad = false;
                        }
                        // String copy of the buffer, kept for binding.
                        sLoadItemBuffer = LoadItemBuffer.ToString();

                        // .Result blocks this background callback until the page arrives. An empty
                        // search makes LoadPatients return null, and null goes back to the
                        // collection as "no items".
                        var onlineSearch = LoadPatients().Result;
                        if (onlineSearch != null)
                        {
                            return onlineSearch;
                        }

                        return null;
                    }
                    catch
                    {
                        return null;
                    }
                }

                return null;
            });
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Runs the first load off the UI thread. The sync handler is attached only after that
            // load finishes. Removing it before adding it keeps a single subscription however many
            // times the page appears.
            Task.Factory.StartNew(async () =>
            {
                await GetBatchParticipants();
                _sync.OnSuccessProcess -= _sync_OnSuccessProcess;
                _sync.OnSuccessProcess += _sync_OnSuccessProcess;
            });

            // Unsubscribing first stops callbacks from piling up when the page appears again.
            MessagingCenter.Instance.Unsubscribe<string>("ConsultationBatchSelected", "BatchStatusUpdated");
            MessagingCenter.Instance.Subscribe<string>("ConsultationBatchSelected", "BatchStatusUpdated", s =>
            {
                // Both properties read the batch workflow id, so a change in batch status has to
                // notify them again for the bindings to update.
                this.RaisePropertyChanged("CanAddParticipants");
                this.RaisePropertyChanged("ShowSignatures");
            });
        }

        private void _sync_OnSuccessProcess(object sender, ISuccessProcessParams e)
        {
            // Only the link action queued by AddBatchParticipants starts a reload, so the list
            // shows the new participant once the server has accepted it.
            if (e.Type == Constants.CustomSyncActions.LinkPatientToGroupSession)
            {
                Task.Factory.StartNew(async () =>
                {
                    await GetBatchParticipants();
                });
            }
        }

        private bool _isLoadingData = false;
        public bool IsLoadingData
        {
            get => _isLoadingData;
            set
            {
                if (_isLoadingData == value) return;

                _isLoadingData = value;
                RaisePropertyChanged(nameof(IsLoadingData));
            }
        }

        public bool ShowSignatures
        {
            get
            {
                // No selected batch means signatures stay hidden.
                if (_selectedUser?.ConsultationBatch == null) return false;

                // Signatures are shown only while the batch is in the EndSession workflow.
                return _selectedUser?.ConsultationBatch?.BatchWorkflowId == BatchWorkflows.EndSession;
            }
        }

        private List<VMPatient> _linkedParticipants = new List<VMPatient>();
        public List<VMPatient> LinkedParticipants
        {
            get => _linkedParticipants;
            set
            {
                // Equals on two lists compares references, so every new list returned by a reload
                // raises the change, even when its contents are the same.
                if (Equals(LinkedParticipants, value)) return;

                _linkedParticipants = value;
                RaisePropertyChanged(nameof(LinkedParticipants));
            }
        }

        private bool _lazyLoad;
        public bool LazyLoad
        {
            get
            {
                return _lazyLoad;
            }
            set
            {
                if (_lazyLoad == value) return;

                _lazyLoad = value;
                RaisePropertyChanged(nameof(LazyLoad));
            }
        }

        /// <summary>
        /// Initial buffer of one page. SearchCommand sets it back to 10 on every new search.
        /// </summary>
        int _loadItemBuffer = 10;
        public int LoadItemBuffer
        {
            get => _loadItemBuffer;
            set
            {
                if (_loadItemBuffer == value) return;

                _loadItemBuffer = value;
                RaisePropertyChanged(nameof(LoadItemBuffer));
            }
        }

        private string _searchText;
        public string SearchText
        {
            get
            {
                return _searchText;
            }

            set
            {
                // Ordinal comparison, so a change in letter case counts as a new value.
                if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;
                _searchText = value;
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        private string currentSearch;
        private ListViewLoadOnDemandCollection _participants;
        public ListViewLoadOnDemandCollection Participants
        {
            get => _participants;
            set
            {
                if (Equals(_participants, value)) return;

                _participants = value;
                RaisePropertyChanged(nameof(Participants));
            }
        }

        /// <summary>
        /// AnySearchField on this filter is what both server requests search on. GetFilters and
        /// FilterColumns build the request parameters from it.
        /// </summary>
        VMPatient _patientFilter = new VMPatient();
        public VMPatient PatientFilter
        {
            get => _patientFilter;
            set
            {
                if (Equals(_patientFilter, value)) return;
                _patientFilter = value;
                RaisePropertyChanged(nameof(PatientFilter));
            }
        }

        private VMPatient _selectedParticipant;
        public VMPatient SelectedParticipant
        {
            get
            {
                return _selectedParticipant;
            }
            set
            {
                // The setter never stores a non-null value, so a null from the list is ignored and
                // has no effect.
                if (Equals(_selectedParticipant, value)) return;

                // Picking a row clears the search and the results on the UI thread, then links the
                // person in the background.
                if(value != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SearchText = "";
                        Participants.Clear();
                    });

                    Task.Factory.StartNew(async () =>
                    {
                        // On tablets the short delay lets the selection finish before the popups
                        // are closed.
                        if (Device.Idiom == TargetIdiom.Tablet) await Task.Delay(300);
                        // Closes the search popup before the link is stored.
                        CancelCommand.Execute(null);
                        await AddBatchParticipants(value);
                    });

                    // Clearing the backing field and raising the change removes the list's
                    // highlight, so the same person can be picked again.
                    _selectedParticipant = null;
                    RaisePropertyChanged("SelectedParticipant");
                }
            }
        }

        public bool AllowedToScanBarcode
        {
            get
            {
                // Read straight from the project settings each time, so no change notification is
                // raised for it.
                return ProjectSpecificSettings.ScanBarcode;
            }
        }

        int _totalOnlinePatientCount = 0;
        public int TotalOnlinePatientCount
        {
            get => _totalOnlinePatientCount;
            set
            {
                if (_totalOnlinePatientCount == value) return;

                _totalOnlinePatientCount = value;
                // TotalPatientCount is derived from this value, so its bindings are notified as
                // well.
                RaisePropertyChanged(nameof(TotalPatientCount));
                RaisePropertyChanged(nameof(TotalOnlinePatientCount));
            }
        }

        bool _searchingOnline = false;
        public bool SearchingOnline
        {
            get => _searchingOnline;
            set
            {
                if (_searchingOnline == value) return;

                _searchingOnline = value;
                RaisePropertyChanged(nameof(SearchingOnline));
            }
        }

        int _currentListPage = 0;
        public int CurrentListPage
        {
            get => _currentListPage;
            set
            {
                if (_currentListPage == value) return;

                _currentListPage = value;
                RaisePropertyChanged(nameof(CurrentListPage));
            }
        }

        int _pageCount = 10;
        public int PageCount
        {
            get => _pageCount;
            set
            {
                if (_pageCount == value) return;

                _pageCount = value;
                RaisePropertyChanged(nameof(PageCount));
            }
        }

        int _currentStartCount = 0;
        public int CurrentStartCount
        {
            get => _currentStartCount;
            set
            {
                if (_currentStartCount == value) return;

                _currentStartCount = value;
                RaisePropertyChanged(nameof(CurrentStartCount));
            }
        }

        int _totalOfflinePatientCount = 0;
        public int TotalOfflinePatientCount
        {
            get => _totalOfflinePatientCount;
            set
            {
                if (_totalOfflinePatientCount == value) return;

                _totalOfflinePatientCount = value;
                // Same notification of the derived total as on the online count.
                RaisePropertyChanged(nameof(TotalPatientCount));
                RaisePropertyChanged(nameof(TotalOfflinePatientCount));
            }
        }

        string _sTotalPatientCount;
        public string sTotalPatientCount
        {
            get => _sTotalPatientCount;
            set
            {
                if (string.Equals(_sTotalPatientCount, value, StringComparison.Ordinal)) return;

                _sTotalPatientCount = value;
                RaisePropertyChanged(nameof(sTotalPatientCount));
            }
        }

        /// <summary>
        /// Display string of LoadItemBuffer, updated wherever the buffer is recalculated during
        /// paging.
        /// </summary>
        string _sLoadItemBuffer = "1";
        public string sLoadItemBuffer
        {
            get => _sLoadItemBuffer;
            set
            {
                if (string.Equals(_sLoadItemBuffer, value, StringComparison.Ordinal)) return;

                _sLoadItemBuffer = value;
                RaisePropertyChanged(nameof(sLoadItemBuffer));
            }
        }

        public int TotalPatientCount
        {
            get
            {
                // Online and offline counts added together. Paging and NoItems both use this
                // total.
                return TotalOnlinePatientCount + TotalOfflinePatientCount;
            }
        }

        bool _noItems = false;
        public bool NoItems
        {
            get => _noItems;
            set
            {
                if (_noItems == value) return;

                _noItems = value;
                RaisePropertyChanged(nameof(NoItems));
            }
        }

        public bool CanAddParticipants
        {
            get
            {
                // Adding participants is allowed only while the batch is in the NewSession
                // workflow.
                if (_selectedUser?.ConsultationBatch == null) return false;

                return _selectedUser?.ConsultationBatch?.BatchWorkflowId == BatchWorkflows.NewSession;
            }
        }

        public ICommand HomeCommand
        {
            // Passes the request to the HomeCommand of the menu page's binding context. The casts
            // require _shell to be a ShellMasterDetailContainer and the menu's BindingContext to
            // be a MainMasterPageModel; otherwise an InvalidCastException is thrown.
            get => new Command(() =>
            {
                ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).HomeCommand.Execute(null);
            });
        }

        public ICommand SearchParticipantsCommand
        {
            get => new Command(() =>
            {
                // The popup binds to this page model, so its search box and results share
                // SearchText and Participants with the page.
                var popup = new ParticipantSearchPopup();
                popup.BindingContext = this;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                });
            });
        }

        ICommand _searchCommand = null;
        public ICommand SearchCommand
        {
            get
            {
                // Created once and cached, unlike the other commands, which build a new Command on
                // every read.
                if (_searchCommand == null)
                    _searchCommand = new Command(async (arg) =>
                    {
                        // A null argument comes from the debounced text-change path and adds a
                        // further 700 ms wait. Running the command with any argument skips the
                        // wait.
                        if(arg == null)
                        await Task.Delay(700);

                        try
                        {
                            // Resets the counts, buffer and list before a new search, so the
                            // load-on-demand callback cannot page on from the previous results.
                            TotalOnlinePatientCount = 0;
                            currentSearch = SearchText;
                            LazyLoad = true;
                            LoadItemBuffer = 10;
                            Participants.Clear();
                            PatientFilter.AnySearchField = SearchText;
                            var patientResults = new List<VMPatient>();

                            // StartNew with an async lambda returns a Task<Task>. It is
                            // unwrapped, so WhenAll waits for the inner search to finish.
                            var onlineSearchTask = Task.Factory.StartNew(async () =>
                            {
                                // Empty text leaves the list cleared and turns off lazy loading
                                // without calling the server.
                                if(string.IsNullOrEmpty(SearchText))
                                {
                                    LazyLoad = false;
                                    return;
                                }

                                // The busy flag is bound to the UI, so it is set on the main
                                // thread.
                                Device.BeginInvokeOnMainThread(() => SearchingOnline = true);

                                var onlineSearch = await SearchOnline();

                                // Left anti-join on Id: keeps only the online patients that have
                                // no match in patientResults.
                                List<VMPatient> onlinePatients = (from onlinePatient in onlineSearch
                                                                  join offline in patientResults
                                                                  on onlinePatient.Id equals offline.Id
                                                                  into g
                                                                  from gNN in g.DefaultIfEmpty()
                                                                  where gNN == null
                                                                  select onlinePatient).ToList();

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    foreach (var patient in onlinePatients)
                                    {
                                        // Skips any Id already in the list, such as rows the
                                        // load-on-demand callback may already have added.
                                        if(!Participants.Any(o => ((VMPatient)o).Id == patient.Id))
                                        Participants.Add(patient);
                                    }

                                    SearchingOnline = false;
                                    // The "no items" state depends on the server total, not on how
                                    // many rows have been added so far.
                                    NoItems = this.TotalPatientCount == 0;
                                });
                            });


                            await Task.WhenAll(onlineSearchTask.Unwrap());
                        }
                        catch (Exception ex)
                        {
                            // Turns off the busy flag and shows a short toast. The list stays
                            // cleared.
                            Device.BeginInvokeOnMainThread(() => SearchingOnline = false);
                            UserDialogs.Instance.Toast("Failed to search");
                        }
                        finally
                        {

                        }
                    });
                return _searchCommand;
            }
        }

        public ICommand SearchBarTextChangedCommand
        {
            get => new Command(async (f) =>
            {
                try
                {
                    // Swaps in a new token source and cancels the old one, so a wait still pending
                    // from an earlier keystroke is abandoned.
                    Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();

                    // Only a delay that runs to completion reaches the continuation, so a search
                    // starts only after 1000 ms with no further typing. Cancelled waits make the
                    // await throw, and the empty catch below absorbs that.
                    await Task.Delay(TimeSpan.FromMilliseconds(debounceDelay), throttleCts.Token)
                            .ContinueWith(async (task) =>
                            {
                                // The continuation runs on the caller's synchronization context
                                // and searches only when the command parameter carries
                                // text-changed arguments.
                                Xamarin.Forms.TextChangedEventArgs eventArgs = (Xamarin.Forms.TextChangedEventArgs)f;
                                if (eventArgs != null)
                                {
                                    SearchCommand.Execute(null);
                                }
                            },
                            CancellationToken.None,
                            TaskContinuationOptions.OnlyOnRanToCompletion,
                            TaskScheduler.FromCurrentSynchronizationContext());
                }
                catch { }
            });
        }

        public ICommand CancelCommand
        {
            get => new Command(() =>
            {
                // Popup navigation runs on the main thread. Errors while closing popups are
                // ignored, so cancelling never throws to the caller.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
                    {
                        try
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                        }
                        catch
                        {

                        }

                    }
                });
            });
        }

        /// <summary>
        /// Quiet period, in milliseconds, that SearchBarTextChangedCommand waits before searching.
        /// </summary>
        private int debounceDelay = 1000;

        private CancellationTokenSource throttleCts = new CancellationTokenSource();

        public async Task<List<VMPatient>> SearchOnline()
        {
            // A new online search always starts from the first page.
            CurrentListPage = 0;

            // Without an internet connection the search ends at once with an empty result and no
            // further paging.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                UserDialogs.Instance.Toast("No internet connection available to search online");
                LazyLoad = false;
                return new List<VMPatient>();
            }

            // The outer task only starts the inner async work, so awaiting it does not wait for
            // the count request to finish.
            await Task.Factory.StartNew(async () =>
            {
                currentSearch = PatientFilter.AnySearchField;

                // The count request needs search text; an empty filter skips it.
                if(string.IsNullOrEmpty(currentSearch)) return;

                        SearchParams searchParams = new SearchParams
                        {
                            StartCount = CurrentStartCount + (PageCount * CurrentListPage),
                            PageSize = PageCount,
                            SelectedColumns = PatientFilter.FilterColumns,
                            Filters = PatientFilter.GetFilters(),
                            Sort = new PropertySort()
                        };

                        // The request sends the selected batch id in the route and the selected
                        // project in a "project" header. The list request in LoadPatients does the
                        // same.
                        var resultCount = await _webApi.PostAsync<int>($"api/consultationBatch/GetAvailableParticipantsLazyCount/{_selectedUser.ConsultationBatchId}", searchParams, headers: new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
                        if (resultCount.Success)
                        {
                            TotalOnlinePatientCount = resultCount.Data;
                            // The text shown for the count uses the total, including offline rows,
                            // followed by " Results".
                            sTotalPatientCount = TotalPatientCount.ToString() + " Results";

                            // CurrentListPage is 0 here, so the divisor counts as 1 page. With
                            // size 10 and no offline rows: 25 results give a buffer of 10, and 7
                            // results give 8.
                            LoadItemBuffer = TotalOnlinePatientCount > (PageCount * (CurrentListPage == 0 ? 1 : CurrentListPage)) ? (PageCount * (CurrentListPage == 0 ? 1 : CurrentListPage) + TotalOfflinePatientCount) : (TotalPatientCount + 1);
                            int count = (PageCount * (CurrentListPage));
                            if (Device.RuntimePlatform == "Android")
                            {
                                // With CurrentListPage at 0 the right side is 0, so any
                                // non-negative count turns lazy loading on for Android. On iOS it
                                // is turned off, and other platforms keep their current value.
                                LazyLoad = (TotalOnlinePatientCount >= PageCount * CurrentListPage);
                            }
                            else if (Device.RuntimePlatform == "iOS")
                            {
                                LazyLoad = false;
                            }
                            sLoadItemBuffer = LoadItemBuffer.ToString();
                        }
                        else
                            LazyLoad = false;
            });

            return await LoadPatients();
        }

        private async Task<List<VMPatient>> LoadPatients()
        {
            // Returns null, not an empty list, when there is no search text. The load-on-demand
            // callback passes that null on to the collection.
            if(String.IsNullOrEmpty(PatientFilter.AnySearchField)) return null;
            SearchParams searchParams = new SearchParams
            {
                StartCount = CurrentStartCount + (PageCount * CurrentListPage),
                PageSize = PageCount,
                SelectedColumns = PatientFilter.FilterColumns,
                Filters = PatientFilter.GetFilters(),
                Sort = new PropertySort()
            };

            var result = await _webApi.PostAsync<List<VMPatient>>($"api/consultationBatch/GetAvailableParticipantsLazy/{_selectedUser.ConsultationBatchId}", searchParams, headers: new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
            if (result.Success)
            {
                // Marks every row as coming from the server before it is returned.
                foreach (var res in result.Data)
                    res.OnlinePatient = true;

                return result.Data;
            }

            // A failed request gives an empty list, so callers can enumerate the result without a
            // null check.
            return new List<VMPatient>();
        }
        private async Task GetBatchParticipants()
        {
            try
            {
                // The wait sits inside try, so finally always releases the slot it took.
                await _loadParticipantsSemaphore.WaitAsync();
                IsLoadingData = true;
                // Reads the linked participants for the selected batch from the local repository
                // through GroupSessionHelper.
                LinkedParticipants = await GroupSessionHelper.GetParticipantsForBatch(_repo, _selectedUser.ConsultationBatchId);
                // Whether participants can be added depends on the batch, so the property is
                // notified again after each reload.
                this.RaisePropertyChanged("CanAddParticipants");
                IsLoadingData = false;
            }
            catch (Exception ex)
            {
                Debugger.Break();
            }
            finally
            {
                _loadParticipantsSemaphore.Release();
            }
        }

        private async Task AddBatchParticipants(VMPatient patient)
        {
            try
            {

                // The link is stored as a sync action. The action carries the serialized
                // patient–batch pair in ExtraData and is keyed by the patient's id.
                IsLoadingData = true;
            var patientBatch = new VMLinkPatientGroupSession
                {
                    PatientId = patient.Id,
                    ConsultationBatchId = _selectedUser.ConsultationBatchId.Value
                };
            var patientSync = new SyncAction
            {
                FromBroker = false,
                CustomSyncType = Constants.CustomSyncActions.LinkPatientToGroupSession,
                AffectedId = patient.Id,
                FriendlyName = "Linking participant to group session",
                ExtraData = JsonConvert.SerializeObject(patientBatch)
            };

            // The action is written to the local repository before it is handed to the sync
            // provider.
            await _repo.Insert(patientSync);
            // When this action succeeds, _sync_OnSuccessProcess reloads the list as well.
            await _sync.SyncData(new List<SyncAction> { patientSync });

                await GetBatchParticipants();
            }
            catch (Exception ex)
            {

            }
        }

        private async Task<VMPatient> CheckGroupSignature(VMPatient patient)
        {
            // Consultations for this patient with WorkFlowId 0, newest first. The first one is
            // used, and its id is Guid.Empty when there is none.
            var Consultations = await _repo.Database.Table<Consultation>().Where(k => k.PatientId == patient.Id && k.WorkFlowId == 0).OrderByDescending(c => c.ConsultationDate).ToListAsync();

            var consIds = Consultations.Select(d => d.Id).FirstOrDefault();

            // Property items marked with an "isConsultationBatchId" setting. Their questionnaire
            // items give the ids of the groups that hold a session answer.
            List<QuestionnaireItemPropertyItem> qipi = (await _repo.Database.GetAllWithChildrenAsync<QuestionnaireItemPropertyItem>()).Where(d =>
            d.QuestionnaireItemPropertyItemSettings.Any(c => c.Name == "isConsultationBatchId")).ToList();

            IEnumerable<QuestionnaireItemPropertyItem> collection = qipi;
            List<QuestionnaireItem> database = await _repo.Database.Table<QuestionnaireItem>().ToListAsync();
            List<Guid> groupIds = collection.Join(database, q => q.QuestionnaireItemId, d => d.Id, (q, d) => d.QuestionnaireGroupId).ToList();

            // First group answer in that consultation that belongs to one of those groups.
            var qgaIds = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(h => consIds == h.ConsultationId && h.QuestionnaireGroupId != null && groupIds.Contains(h.QuestionnaireGroupId.Value)).FirstOrDefaultAsync();

            if(qgaIds != null)
            {
                // The session answer is the one in that group answer whose Guid value is the
                // selected batch id.
                var sessionAnswer = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(d => d.QuestionnaireGroupAnswerId == qgaIds.Id && d.GuidValue == _selectedUser.ConsultationBatchId)
                                                                                                    .FirstOrDefaultAsync();

                // If no answer names this batch, GroupSessionSignatureLoaded keeps its current
                // value.
                if (sessionAnswer != null)
                {
                    // In each sessionIds tuple, Item2 is matched against the answered property
                    // item, and Item3 is then used as the signature property item id.
                    var signature = (from d in Constants.SYROVANGroupSessions.sessionIds
                                     where d.Item2 == sessionAnswer.QuestionnaireItemPropertyItemId
                                     select d.Item3).FirstOrDefault();

                    // The signature counts as loaded only when its property answer in the same
                    // group answer has a non-empty string value.
                    var cur = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(d => d.QuestionnaireItemPropertyItemId == signature && !string.IsNullOrEmpty(d.StringValue)
                    && d.QuestionnaireGroupAnswerId == qgaIds.Id).FirstOrDefaultAsync();

                    if (cur != null)
                    {
                        patient.GroupSessionSignatureLoaded = true;
                    }
                    else
                        patient.GroupSessionSignatureLoaded = false;
                }
            }
            else
                patient.GroupSessionSignatureLoaded = false;

            return patient;
        }

        #region "Participant Signature"

        public ICommand CaputerParticipantSignatureCommand
        {
            get => new Command((s) =>
            {
                var patient = s as VMPatient;
                if (patient != null)
                {
                    // The second argument opens the popup for capture; ViewSignatureCommand passes
                    // false to show only. Only capture subscribes to the save result.
                    var popup = new ParticipantSignaturePopup(patient, true);

                    // Removing before adding keeps one handler on this popup instance.
                    popup.OnSaveSignatureResult -= Popup_OnSaveSignatureResult;
                    popup.OnSaveSignatureResult += Popup_OnSaveSignatureResult;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                    });

                }
            });
        }

        public ICommand ViewSignatureCommand
        {
            get => new Command((s) =>
            {
                var patient = s as VMPatient;
                if (patient != null)
                {
                    var popup = new ParticipantSignaturePopup(patient, false);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                    });

                }
            });
        }

        private void Popup_OnSaveSignatureResult(object sender, Tuple<PhotoPageModelItem, VMPatient> e)
        {
            // Runs off the UI thread. Any exception stays inside the task and is never observed.
            Task.Run(async () =>
            {
                    //attach photo
                    var consultations = await _repo.Database.Table<Consultation>().Where(k => k.PatientId == e.Item2.Id && k.WorkFlowId == 0).OrderByDescending(c => c.ConsultationDate).ToListAsync();
                    var consultationId = consultations.Select(d => d.Id).FirstOrDefault();

                    var qgaIds = await GroupSessionHelper.GetGroupSessionQGA(_repo, consultationId, _selectedUser.ConsultationBatchId);
                    var ig = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(d => d.QuestionnaireGroupAnswerId == qgaIds.Id).ToListAsync();

                    var currentSignatureId = Guid.Empty;
                    var currentQuestionnaireGroupAnswerId = Guid.Empty;

                    // Walks the sessions in Item1 order. If more than one matches the selected
                    // batch, the last match sets the signature item and group answer.
                    foreach (var session in Constants.SYROVANGroupSessions.sessionIds.OrderBy(d => d.Item1))
                    {
                        var cur = ig.Where(d => d.QuestionnaireItemPropertyItemId == session.Item2).FirstOrDefault();
                        if (cur == null) continue;

                        if (cur.GuidValue == _selectedUser.ConsultationBatchId)
                        {
                            currentSignatureId = session.Item3;
                            currentQuestionnaireGroupAnswerId = cur.QuestionnaireGroupAnswerId;

                        }
                    }

                    var photo = e.Item1;
                    // An unset Id marks a photo that is not stored yet. It gets a new Id, and a
                    // document record is created for it only in that case.
                    var isNewPhoto = photo.Id == Guid.Empty;
                    if (isNewPhoto)
                        photo.Id = Guid.NewGuid();

                    if (isNewPhoto)
                        await CreateDigitalCabinet(new DigitalCabinetDocument
                    {
                            DateStamp = DateTime.Now,
                            Id = photo.Id,
                            FilePath = photo.Path,
                            Status = (byte)Torretec.Interfaces.DigitalCabinetDocumentStatus.WaitingSync,
                            DocumentCategoryId = Repository.Constants.DocumentCategories.RawSignature
                    }, currentSignatureId, _repo, e.Item2.Id, currentSignatureId, Path.GetFileName(photo.Path), consultationId);

                    var allIds = new List<Guid> { photo.Id };
                    // Keeps only this photo: other signature documents filed under the same
                    // property item for this consultation are deleted.
                    await RemoveDeletedDocs(allIds, currentSignatureId, _repo, consultationId);

                    // Looks for an existing answer, and reuses its Id so the save below updates
                    // that row instead of adding a second one.
                    var idgme = (await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(qp => qp.QuestionnaireGroupAnswerId == currentQuestionnaireGroupAnswerId && qp.QuestionnaireItemPropertyItemId == currentSignatureId).FirstOrDefaultAsync());

                    var qpa = idgme;
                    if (qpa == null)
                        qpa = new QuestionnaireItemPropertyItemAnswer()
                        {
                            Id = Guid.NewGuid(),
                            StringValue = photo.Id.ToString(),
                            QuestionnaireGroupAnswerId = currentQuestionnaireGroupAnswerId,
                            QuestionnaireItemPropertyItemId = currentSignatureId,
                            Datestamp = DateTime.Now
                        };
                    else
                        qpa = new QuestionnaireItemPropertyItemAnswer()
                        {
                            Id = idgme.Id,
                            StringValue = photo.Id.ToString(),
                            QuestionnaireGroupAnswerId = currentQuestionnaireGroupAnswerId,
                            QuestionnaireItemPropertyItemId = currentSignatureId,
                            Datestamp = DateTime.Now
                        };

                    // The answer stores the photo's Id as text, which is what CheckGroupSignature
                    // tests for a non-empty value.
                    await _repo.InsertOrUpdate(qpa, true);
                    _repo.TriggerBackgroundSync();

                    var linkedParticipant = this.LinkedParticipants.Where(a => a.Id == e.Item2.Id).FirstOrDefault();
                    // Reloads under the shared semaphore so the list shows the new signature
                    // state.
                    await GetBatchParticipants();
                });
        }


        private async Task<DigitalCabinet> CreateDigitalCabinet(DigitalCabinetDocument document, Guid referenceId, IRepoService<SQLiteAsyncConnection> _repo, Guid selectedPersonId, Guid questionnaireItemPropertyItemId, string filename, Guid consultationId)
        {
            // Description format: day, short month name, year and 24-hour time, followed by " -
            // Group Session Signature".
            string currentDateTime = DateTime.Now.ToString("dd MMM yyyy HH:mm");
            var description = currentDateTime + " - Group Session Signature";

            var newId = Guid.NewGuid();
            // Document name: "Group Session Signature_", then the person's id, "_", and the file
            // name.
            document.DocumentName = GetDocName("Group Session Signature_" + selectedPersonId.ToString(), filename);

            // The document row is saved first, so the three cabinet rows below can point to its
            // Id.
            await _repo.InsertOrUpdate(document, true, false);

            // Top of a three-level chain that shares one document: patient, then consultation,
            // then property item. Each level's ParentDigitalCabinetId points to the one above it.
            var dc = new DigitalCabinet
            {
                Id = newId,
                ReferenceId = selectedPersonId,
                ReferenceTableName = "Patient",
                DigitalCabinetDocumentId = document.Id,
                ParentDigitalCabinetId = null,
                Status = (byte)1,
                DateStamp = DateTime.Now,
                DigitalCabinetDocument = document,
                Description = description
            };

            await _repo.InsertOrUpdate(dc, true, false, null, null, consultationId);

            var dc2newId = Guid.NewGuid();
            var dc2 = new DigitalCabinet
            {
                Id = dc2newId,
                ReferenceId = consultationId,
                ReferenceTableName = "Consultation",
                DigitalCabinetDocumentId = document.Id,
                ParentDigitalCabinetId = newId,
                Status = (byte)1,
                DateStamp = DateTime.Now,
                DigitalCabinetDocument = document,
                Description = description
            };

            // RemoveDeletedDocs looks up consultation-level rows like this one to find the
            // property-item rows beneath them.
            await _repo.InsertOrUpdate(dc2, true, false, null, null, consultationId);

            var dc3 = new DigitalCabinet
            {
                Id = Guid.NewGuid(),
                ReferenceId = referenceId,
                ReferenceTableName = "QuestionnaireItemPropertyItem",
                DigitalCabinetDocumentId = document.Id,
                ParentDigitalCabinetId = dc2newId,
                Status = (byte)1,
                DateStamp = DateTime.Now,
                DigitalCabinetDocument = document,
                Description = description
            };

            // The leaf row is keyed by referenceId, which is the signature property item id passed
            // in by the caller.
            await _repo.InsertOrUpdate(dc3, true, false, null, null, consultationId);

            // Returns the patient-level row, the root of the chain.
            return dc;
        }

        private string GetDocName(string text, string v)
        {
            return text + "_" + v;
        }

        private async Task RemoveDeletedDocs(List<Guid> keepPhotos, Guid referenceId, IRepoService<SQLiteAsyncConnection> _repo, Guid consultationId)
        {
            var allDocsReferenceId = consultationId;
            string allDocsReferenceTable = "Consultation";
            // Consultation-level cabinet rows for this consultation. Their Ids are the parents
            // searched for on the next query.
            var allDocs = await _repo.Database.Table<DigitalCabinet>().Where(o => o.ReferenceId == allDocsReferenceId && o.ReferenceTableName == allDocsReferenceTable)
                .ToListAsync();

            var allDocIds = allDocs.Select(o => (Guid?)o.Id).ToList();

            // Property-item rows under those parents that carry this referenceId and whose
            // document is not in keepPhotos. These are the rows to remove.
            var qipiRelatedDocsDeleted = (await _repo.Database.Table<DigitalCabinet>().Where(o => allDocIds.Contains(o.ParentDigitalCabinetId) && o.ReferenceId == referenceId && o.ReferenceTableName == "QuestionnaireItemPropertyItem" && !keepPhotos.Contains(o.DigitalCabinetDocumentId)).ToListAsync());

            foreach (var deletedDoc in qipiRelatedDocsDeleted)
            {
                // Deletes the document records first; the original comment states this also
                // removes the file on the server and in local storage.
                var otherCabinets = await _repo.Database.Table<DigitalCabinetDocument>().Where(o => o.Id == deletedDoc.DigitalCabinetDocumentId).ToListAsync();

                foreach (var otherCabinetsWithFile in otherCabinets)
                    //Delete related file in server & local storage
                    await _repo.Delete(otherCabinetsWithFile, otherCabinetsWithFile.ServerCreated, otherCabinetsWithFile.ServerCreated);

                //Delete related entries in DC
                //Delete any other occurances of it in entire DC
                var otherCabinetsWithoutFile = await _repo.Database.Table<DigitalCabinet>().Where(o => o.DigitalCabinetDocumentId == deletedDoc.DigitalCabinetDocumentId && o.Id != deletedDoc.Id)
                                                                                     .ToListAsync();
                foreach (var otherCabinetsWithFile in otherCabinetsWithoutFile)
                    await _repo.Delete(otherCabinetsWithFile);

                // The property-item row itself is deleted last.
                await _repo.Delete(deletedDoc);
            }
        }

        #endregion "Participant Signature"



        public Xamarin.Forms.Command BarCodeCommand
        {
            get => new Xamarin.Forms.Command(async () =>
            {
                // Removing before adding keeps one scan handler on the popup.
                var popup = new ScanBarCodePopup();
                popup.OnScanCompleted -= Popup_OnScanCompleted;
                popup.OnScanCompleted += Popup_OnScanCompleted;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
            });
        }

        private void Popup_OnScanCompleted(object sender, string e)
        {
            if (!String.IsNullOrEmpty(e))
            {
                // An empty scan is ignored. A scan result only fills SearchText; this method does
                // not start a search itself.
                SearchText = e;
            }
        }
    }
}
