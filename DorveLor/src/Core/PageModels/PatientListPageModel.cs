/*
 * Drives a patient list screen that merges patients stored in the local SQLite database with
 * patients found through a web API search. Init subscribes to messages, builds a load-on-demand
 * list whose callback pages further server results in, and fills the list with the most recent
 * local patients. SearchCommand clears the list and runs an offline query and an online
 * count-plus-page request side by side, then adds results on the main thread while skipping
 * duplicate Ids. The running totals, the current page index and the page size are shared by the
 * search, the paging callback and the bound loading flags. Choosing a patient, or adding one, only
 * broadcasts a MessagingCenter message for other code to act on.
 */
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Repository.Models;
using Repository.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Torretec.Common.MessagingCenterMessages;
using Torretec.Common.Models;
using System.Threading.Tasks;
using Torretec.Interfaces;
using System.Threading;
using Telerik.XamarinForms.DataControls.ListView;
using Torretec.Common.FormBuilder.Pages;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using DorveLor.Providers.Interfaces;

namespace DorveLor.Core.PageModels
{
    public class PatientListPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Every local query goes through this repository's Database property, which is a SQLite
        /// async connection.
        /// </summary>
        private IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        /// <summary>
        /// Only UserId is read here: patients with no default practice still match a facility
        /// filter when this user downloaded them.
        /// </summary>
        private ICredentialService _creds;
        /// <summary>
        /// Posts to the lazy search and lazy count endpoints, always with the selected project id
        /// in a "project" header.
        /// </summary>
        private IWebApiComms _webApi;
        /// <summary>
        /// ViewIsAppearing clears the consultation and patient ids held here each time the list is
        /// shown.
        /// </summary>
        private ISelectedUser _selectedUser;

        /// <summary>
        /// Holds the text of the most recently started search; the search paths write it, and
        /// option toggles and refresh messages reset it.
        /// </summary>
        private string currentSearch;

        public PatientListPageModel(IRepoService<SQLite.SQLiteAsyncConnection> repo,
                                    ICredentialService creds,
                                    IWebApiComms webApi,
                                    ISelectedUser selectedUser)
        {
            _repo = repo;
            _creds = creds;
            _webApi = webApi;
            _selectedUser = selectedUser;
        }

        /// <summary>
        /// Becomes true only when the facility list holds more than one entry. For example, two
        /// linked facilities plus the inserted "All Facilities" entry give three entries, while a
        /// single facility stays hidden.
        /// </summary>
        private bool _showFacilityFilter { get; set; }
        public bool ShowFacilityFilter
        {
            get => _showFacilityFilter;
            set
            {
                if (_showFacilityFilter == value) return;
                _showFacilityFilter = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Read from project settings on every get, and no change notification is raised for it.
        /// </summary>
        public bool AllowedToScanBarcode
        {
            get
            {
                return ProjectSpecificSettings.ScanBarcode;
            }
        }

        /// <summary>
        /// Clears the busy flag and the selection when the page leaves the screen, then broadcasts
        /// RefreshPatientViews with an empty id so other views can refresh.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            if (GettingThingsReady)
                GettingThingsReady = false;

            SelectedPatient = null;
            MessagingCenter.Instance.Send("PatientSelectedMessage", "RefreshPatientViews", Guid.Empty);
        }

        /// <summary>
        /// Runs once per page model before the page appears. Patients must exist before the
        /// background task below adds local patients to it.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            // A refresh request only marks a reload; ViewIsAppearing then reruns the search
            // without its delay. The received patient id is not used, so the whole list is
            // searched again.
            MessagingCenter.Instance.Subscribe<string, Guid>("PatientSelectedMessage", "RefreshPatient", async (s, patientId) => {

                ReloadPending = true;

                currentSearch = Guid.Empty.ToString();
            });

            // The Telerik list view calls this when the user asks for more items. Returning null
            // ends that request without adding rows, and the returned list is appended otherwise.
            Patients = new ListViewLoadOnDemandCollection((cancelationToken) =>
            {
                // Stops once the pages already fetched cover the online total. For example, with
                // 25 online results, PageCount 10 and CurrentListPage 3, 25 <= 30 ends loading;
                // with online results switched off, the load-more affordance is also turned off.
                if (TotalOnlinePatientCount <= PageCount * CurrentListPage)
                {
                    if (!IncludeOnline)
                        LazyLoad = false;
                    return null;
                }

                List<VMPatient> patients = new List<VMPatient>();
                try
                {
                    // Advances the page before fetching so that LoadPatients, which starts at
                    // CurrentStartCount + PageCount * CurrentListPage, skips pages already shown.
                    // After SearchOnline resets the page to 0, the first extra request fetches
                    // from offset 10.
                    CurrentListPage++;

                    // Inside this branch the ternary always yields PageCount * CurrentListPage.
                    // With a total of 25 and page 2, the buffer becomes 20 and more loading stays
                    // enabled.
                    if (TotalPatientCount > PageCount * CurrentListPage)
                    {
                        LoadItemBuffer = TotalPatientCount > PageCount * CurrentListPage ? PageCount * CurrentListPage : TotalPatientCount + 1;
                        LazyLoad = true;
                    }
                    else
                    {
                        // In this branch the ternary yields TotalPatientCount + 1. With a total of
                        // 25 and page 3, that gives 26, and more loading is turned off.
                        LoadItemBuffer = TotalPatientCount > PageCount * CurrentListPage ? PageCount * CurrentListPage : TotalPatientCount + 1;
                        LazyLoad = false;
                    }
                    // String copy of the buffer size for bindings that need text.
                    sLoadItemBuffer = LoadItemBuffer.ToString();

                    // Waits synchronously for the server page. Any exception, such as a failed
                    // request, falls to the catch below and ends this request with null.
                    return LoadPatients().Result;
                }
                catch
                {
                    return null;
                }
            });

            // Facility lookups and the first local load run off the UI thread. Only the changes to
            // the Patients collection are marshalled back to the main thread.
            Task.Factory.StartNew(async () =>
            {
                if (ProjectSpecificSettings.PatientFacilityEnabled)
                {
                    // This takes two steps: first collect the facility ids linked to the selected
                    // project through FacilityProject, then load those facilities as id/name
                    // lookups.
                    var facilityProjectExecution = await _repo.Database.Table<FacilityProject>().Where(o => o.ProjectId == App.SelectedProjectId).ToListAsync();
                    var facilitiesLinkedToProject = facilityProjectExecution.Select(o => o.FacilityId).ToList();
                    var practices = (await _repo.Database.Table<Facility>().Where(o => facilitiesLinkedToProject.Contains(o.Id)).ToListAsync()).Select(o => new Lookup(o.Id, o.Name)).ToList();
                    if (practices.Count > 0)
                    {
                        // The Guid.Empty entry means "no facility filter" to the local queries and
                        // to SearchOnline. It is added only when there is a real choice to make.
                        if (practices.Count > 1)
                            practices.Insert(0, new Lookup(Guid.Empty, "All Facilities"));

                        // Defaults to the first entry, which is "All Facilities" when there are
                        // several facilities and the only facility otherwise. The property setter
                        // also queues a search.
                        SelectedDefaultPracticeId = practices.First().Id;
                    }
                    Practices = new ObservableCollection<Lookup>(practices);
                    ShowFacilityFilter = Practices.Count > 1;
                }

                // Gets at most the 20 most recent matching local patients.
                var localPatients = await LoadLocalPatients();

                // The list is bound to the view, so additions happen on the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {

                    foreach (var patient in localPatients)
                    {
                        Patients.Add(patient);
                    }

                    // The offline count is the number loaded here, capped at 20, not the number of
                    // matching rows in the database.
                    TotalOfflinePatientCount = localPatients.Count;

                    NoItems = TotalPatientCount == 0;
                });
            });

            // Removing any handler registered under the same subscriber key before subscribing
            // means repeated Init calls leave a single handler.
            MessagingCenter.Instance.Unsubscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage, "Trigger");
            MessagingCenter.Instance.Subscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage, "Trigger", (o, progress) =>
            {
                // Ignores progress reports that are idle or empty, or whose current count exceeds
                // the total.
                if (progress.SyncInProgress && progress.TotalCount > 0 && progress.CurrentCount <= progress.TotalCount)
                {
                    // Dividing by TotalCount + 1 keeps the value below 100 until sync ends. For
                    // example, 10 of 10 gives 10 / 11 * 100 ≈ 90.9, which is shown as 91%.
                    double perc = (progress.CurrentCount / ((double)progress.TotalCount + 1)) * 100;
                    // Updates only when the percentage grows, so the displayed progress does not
                    // move backwards while reports arrive out of order.
                    if (perc > UploadPerc)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                            UploadPerc = (int)Math.Round(perc, 0);
                            UploadProgress = string.Format("{0}% complete", UploadPerc);
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Runs each time the page becomes visible, not only the first time.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if (ReloadPending)
            {
                ReloadPending = false;
                // A non-null argument makes SearchCommand skip its 700 ms delay.
                SearchCommand.Execute(true);
            }

            // Returning to the list clears the selected patient and consultation context, so no
            // earlier selection carries over.
            _selectedUser.ConsultationBatchId = null;
            _selectedUser.ConsultationId = null;
            _selectedUser.SelectedPatientId = null;
            _selectedUser.LatestPatientChecked = null;

            // Rebuilds the facility list each time the page appears, using the same two-step
            // lookup as Init.
            Task.Factory.StartNew(async () =>
            {
                if (ProjectSpecificSettings.PatientFacilityEnabled)
                {
                    var facilityProjectExecution = await _repo.Database.Table<FacilityProject>().Where(o => o.ProjectId == App.SelectedProjectId).ToListAsync();
                    var facilitiesLinkedToProject = facilityProjectExecution.Select(o => o.FacilityId).ToList();
                    var practices = (await _repo.Database.Table<Facility>().Where(o => facilitiesLinkedToProject.Contains(o.Id)).ToListAsync()).Select(o => new Lookup(o.Id, o.Name)).ToList();
                    if (practices.Count > 0)
                    {
                        if (practices.Count > 1)
                            practices.Insert(0, new Lookup(Guid.Empty, "All Facilities"));

                        // The equality check keeps the setter from re-queuing a search when
                        // nothing changed. A differing id resets the filter to the first entry,
                        // which also starts a new search.
                        if (SelectedDefaultPracticeId != practices.First().Id)
                            SelectedDefaultPracticeId = practices.First().Id;
                    }
                    Practices = new ObservableCollection<Lookup>(practices);
                    ShowFacilityFilter = Practices.Count > 1;
                }
            });
        }

        /// <summary>
        /// Adds nothing to the base behaviour for data returned from a popped page.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }
        /// <summary>
        /// Set by the RefreshPatient message and consumed, then reset, by the next ViewIsAppearing.
        /// </summary>
        public bool ReloadPending
        {
            get
            {
                return _reloadPending;
            }
            set
            {
                if (_reloadPending == value)
                    return;
                _reloadPending = value;
                RaisePropertyChanged();
            }
        }
        private bool _reloadPending { get; set; }
        public bool LoadLocal
        {
            get
            {
                return _loadLocal;
            }
            set
            {
                if (_loadLocal == value)
                    return;
                _loadLocal = value;
                RaisePropertyChanged();
            }
        }
        private bool _loadLocal { get; set; } = true;

        /// <summary>
        /// Carries the search into server requests: AnySearchField holds the text, FilterColumns
        /// the selected columns, and GetFilters the filter list.
        /// </summary>
        public VMPatient PatientFilter
        {
            get => _form;
            set
            {
                if (Equals(_form, value))
                    return;
                _form = value;
                RaisePropertyChanged();
            }
        }

        private VMPatient _form { get; set; } = new VMPatient();

        public List<PropertyFilters> Filters
        {
            get => _filters;
            set
            {
                if (Equals(Filters, value))
                    return;
                _filters = value;
                RaisePropertyChanged();
            }
        }

        private List<PropertyFilters> _filters { get; set; }

        public Xamarin.Forms.Command SearchOnlineCommand => new Command(async () =>
        {
        });

        /// <summary>
        /// Each execution creates a new popup and attaches the scan handler before pushing it onto
        /// the popup stack.
        /// </summary>
        public Xamarin.Forms.Command BarCodeCommand => new Command(async () =>
        {
            ScanBarCodePopup popup = new ScanBarCodePopup();
            popup.OnScanCompleted -= Popup_OnScanCompleted;
            popup.OnScanCompleted += Popup_OnScanCompleted;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
        });


        /// <summary>
        /// An empty or null scan result is ignored. Otherwise the scanned text becomes the search
        /// text, and AutoSelect tells the next completed search to pick its single offline match.
        /// </summary>
        private void Popup_OnScanCompleted(object sender, string e)
        {
            if (!string.IsNullOrEmpty(e))
            {
                SearchText = e;
                AutoSelect = true;
            }
        }

        /// <summary>
        /// Wraps the query in LazyLoading so the view can show a loading state. The mapped
        /// VMPatient carries only name, identification number and Id, which is fewer fields than
        /// SearchOffline fills.
        /// </summary>
        private async Task<List<VMPatient>> LoadLocalPatients()
        {
            LazyLoading = true;
            // A patient must match the project and the facility choice, where a null or empty
            // facility id means all. It must also have a matching or null AppId and no
            // MasterPartyId. The newest 20 by Datestamp are kept.
            var patientExecution = _repo.Database.Table<Patient>()
         .Where(o => o.ProjectId == App.SelectedProjectId &&
          (
              SelectedDefaultPracticeId == null || SelectedDefaultPracticeId == Guid.Empty ||
              (
                  o.DefaultPracticeId == SelectedDefaultPracticeId ||
                  (
                      o.DefaultPracticeId == null && o.ProfileUsedToDownload == _creds.UserId
                  )
              )
          ) &&
          (
              // Either privilege exists
              o.AppId == App.SelectedProjectId || o.AppId == null
          ) &&
          (
              // Ensure registered patient only
              o.MasterPartyId == null
          ))
                    .OrderByDescending(o => o.Datestamp).Take(20).ToListAsync();

            // The rows are projected in memory after the SQLite query has returned.
            var patients = (await patientExecution)
     .Select(o =>
           new VMPatient
           {
               FirstName = o.FirstName,
               LastName = o.LastName,
               IdentificationNo = o.IdentificationNo,
               Id = o.Id,
           })
     .ToList();

            LazyLoading = false;

            return patients;
        }

        /// <summary>
        /// Fetches one page of online patients for the current search text, and returns null when
        /// there is no text to search.
        /// </summary>
        private async Task<List<VMPatient>> LoadPatients()
        {
            if (string.IsNullOrEmpty(PatientFilter.AnySearchField))
                return null;

            // The start offset is CurrentStartCount + PageCount * CurrentListPage. For example, 0
            // + 10 * 2 = 20 requests the third page of 10.
            var result = await _webApi.PostAsync<List<VMPatient>>("api/patient/lazy",
              new SearchParams
              {
                  StartCount = CurrentStartCount + (PageCount * CurrentListPage),
                  PageSize = PageCount,
                  SelectedColumns = PatientFilter.FilterColumns,
                  Filters = PatientFilter.GetFilters(),
                  Sort = new PropertySort()
              },
              additionalHeaders: new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });

            // Marks each row as online so the view can tell it apart from local rows. A failed
            // request yields an empty list rather than null.
            if (result.Success)
            {
                foreach (var res in result.Data)
                    res.OnlinePatient = true;

                return result.Data;
            }

            return new List<VMPatient>();
        }

        /// <summary>
        /// Set by a barcode scan, and cleared by SearchCommand after its next run whether or not a
        /// patient was selected.
        /// </summary>
        public bool AutoSelect
        {
            get => _autoSelect;
            set
            {
                if (_autoSelect == value)
                    return;
                _autoSelect = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Used for search when a barcode has been scanned
        /// </summary>
        private bool _autoSelect { get; set; } = false;

        public bool LoadingPatients
        {
            get => _loadingPatients;
            set
            {
                if (_loadingPatients == value)
                    return;
                _loadingPatients = value;
                RaisePropertyChanged();
            }
        }
        private bool _loadingPatients { get; set; }

        /// <summary>
        /// Derived from the two counts; both setters raise a change for this property so bindings
        /// update.
        /// </summary>
        public int TotalPatientCount
        {
            get
            {
                return TotalOnlinePatientCount + TotalOfflinePatientCount;
            }
        }

        public int TotalOnlinePatientCount
        {
            get => _onlinePatientCount;
            set
            {
                if (_onlinePatientCount == value)
                    return;
                _onlinePatientCount = value;
                RaisePropertyChanged(nameof(TotalPatientCount));
                RaisePropertyChanged();
            }
        }

        public int TotalOfflinePatientCount
        {
            get => _offlinePatientCount;
            set
            {
                if (_offlinePatientCount == value)
                    return;
                _offlinePatientCount = value;
                RaisePropertyChanged(nameof(TotalPatientCount));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Display text such as "35 Results", set after a successful online count.
        /// </summary>
        public string sTotalPatientCount
        {
            get => _sTotalPatientCount;
            set
            {
                if (string.Equals(_sTotalPatientCount, value))
                    return;
                _sTotalPatientCount = value;
                RaisePropertyChanged();
            }
        }

        private int _onlinePatientCount { get; set; } = 0;
        private int _offlinePatientCount { get; set; } = 0;
        private string _sTotalPatientCount { get; set; }

        /// <summary>
        /// Zero-based index of the last server page fetched. SearchOnline resets it to 0, and the
        /// load-on-demand callback increments it.
        /// </summary>
        public int CurrentListPage
        {
            get => _currentPage;
            set
            {
                if (_currentPage == value)
                    return;
                _currentPage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Server page size, which defaults to 10 rows.
        /// </summary>
        public int PageCount
        {
            get => _pageCount;
            set
            {
                if (_pageCount == value)
                    return;
                _pageCount = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Bound size of the list's load buffer. SearchCommand resets it to 10, and the count and
        /// paging logic recompute it.
        /// </summary>
        public int LoadItemBuffer
        {
            get => _loadItemCount;
            set
            {
                if (_loadItemCount == value)
                    return;
                _loadItemCount = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Tells the list whether it can still offer to load more items.
        /// </summary>
        public bool LazyLoad
        {
            get => _lazyLoad;
            set
            {
                if (_lazyLoad == value)
                    return;
                _lazyLoad = value;
                RaisePropertyChanged();
            }
        }

        public string sLoadItemBuffer
        {
            get => _loadItemBuffer;
            set
            {
                if (string.Equals(_loadItemBuffer, value))
                    return;
                _loadItemBuffer = value;
                RaisePropertyChanged();
            }
        }

        private int _currentPage { get; set; } = 0;
        private int _pageCount { get; set; } = 10;
        private int _loadItemCount { get; set; } = 10;
        private bool _lazyLoad { get; set; } = false;
        /// <summary>
        /// The text form starts at "1" while the numeric buffer starts at 10.
        /// </summary>
        private string _loadItemBuffer { get; set; } = "1";

        /// <summary>
        /// Base offset added before the page offset in every server request.
        /// </summary>
        public int CurrentStartCount
        {
            get => _currentStartCount;
            set
            {
                if (_currentStartCount == value)
                    return;
                _currentStartCount = value;
                RaisePropertyChanged();
            }
        }

        private int _currentStartCount { get; set; } = 0;

        Task _debounceTask;

        /// <summary>
        /// True while a local query runs; the view can show a loading indicator from it.
        /// </summary>
        public bool LazyLoading
        {
            get
            {
                return _lazyLoading;
            }
            set
            {
                if (_lazyLoading == value)
                    return;
                _lazyLoading = value;
                RaisePropertyChanged();
            }
        }

        private bool _lazyLoading { get; set; }


        /// <summary>
        /// Search
        /// </summary>

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (string.Equals(_searchText, value))
                    return;
                _searchText = value;
                RaisePropertyChanged();
            }
        }
        private string _searchText { get; set; }
        public ListViewLoadOnDemandCollection Patients
        {
            get => _patients;
            set
            {
                if (Equals(Patients, value))
                    return;
                _patients = value;
                RaisePropertyChanged();
            }
        }
        private ListViewLoadOnDemandCollection _patients { get; set; }

        public ObservableCollection<Lookup> Practices
        {
            get => _practices;
            set
            {
                if (Equals(Practices, value))
                    return;
                _practices = value;
                RaisePropertyChanged();
            }
        }
        private ObservableCollection<Lookup> _practices { get; set; }
        /// <summary>
        /// The setter never keeps the value: it always resets to null and raises a change, so the
        /// list clears its selection and the same patient can be tapped again.
        /// </summary>
        public VMPatient SelectedPatient
        {
            get
            {
                return _selectedPatient;
            }
            set
            {
                if (Equals(_selectedPatient, value))
                    return;

                if (value != null)
                {
                    // Marks the page busy until ViewIsDisappearing clears the flag. The message
                    // carrying the patient id is sent from a background task.
                    GettingThingsReady = true;
                    Task.Factory.StartNew(async () =>
                    {
                        // On tablets the message is held back by 300 ms.
                        if (Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet)
                           await Task.Delay(300);

                        MessagingCenter.Instance.Send("PatientSelectedMessage", "Selected", value.Id);
                    });
                    _selectedPatient = null;
                    RaisePropertyChanged();
                }
            }
        }
        private VMPatient _selectedPatient;

        /// <summary>
        /// Busy flag set when a patient is chosen or added, and cleared when the page disappears.
        /// </summary>
        public bool GettingThingsReady
        {
            get => _gettingThingsReady;
            set
            {
                if (_gettingThingsReady == value)
                    return;
                _gettingThingsReady = value;
                RaisePropertyChanged();
            }
        }
        private bool _gettingThingsReady { get; set; }

        /// <summary>
        /// Text such as "91% complete" built from UploadPerc by the sync progress handler.
        /// </summary>
        public string UploadProgress
        {
            get => _uploadProgress;
            set
            {
                if (string.Equals(_uploadProgress, value))
                    return;
                _uploadProgress = value;
                RaisePropertyChanged();
            }
        }
        private string _uploadProgress { get; set; }
        /// <summary>
        /// True while the online part of a search is running; it is set and cleared on the main
        /// thread.
        /// </summary>
        public bool SearchingOnline
        {
            get => _searchingOnline;
            set
            {
                if (_searchingOnline == value)
                    return;
                _searchingOnline = value;
                RaisePropertyChanged();
            }
        }
        private bool _searchingOnline { get; set; } = false;

        public int UploadPerc
        {
            get => _uploadPerc;
            set
            {
                if (_uploadPerc == value)
                    return;
                _uploadPerc = value;
                RaisePropertyChanged();
            }
        }
        private int _uploadPerc { get; set; }
        public string ProgressText
        {
            get => _progressText;
            set
            {
                if (string.Equals(_progressText, value))
                    return;
                _progressText = value;
                RaisePropertyChanged();
            }
        }
        private string _progressText { get; set; } = "Loading";

        /// <summary>
        /// Set whenever a load finishes, from TotalPatientCount == 0.
        /// </summary>
        public bool NoItems
        {
            get => _noItems;
            set
            {
                if (_noItems == value)
                    return;
                _noItems = value;
                RaisePropertyChanged();
            }
        }
        private bool _noItems { get; set; }

        public string EmptyPatientListDisplay
        {
            get
            {
                return App.PatientDisplayNameMultiple;
            }
        }

        /// <summary>
        /// Replaced on every text change; the replaced source is cancelled to drop the pending
        /// search.
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();
        /// <summary>
        /// Quiet time after the last keystroke before a search starts.
        /// </summary>
        int debounceDelay = 1000; // milliseconds

        /// <summary>
        /// Debounces typing. Each change atomically swaps in a new token source and cancels the old
        /// one, then waits one second. If another keystroke cancels the wait, the
        /// OnlyOnRanToCompletion continuation does not run, and the resulting cancellation is
        /// swallowed by the empty catch.
        /// </summary>
        public ICommand SearchBarTextChangedCommand
        {
            get
            {
                if (_searchBarTextChangedCommand == null)
                    _searchBarTextChangedCommand = new Xamarin.Forms.Command(async f =>
                    {
                        try
                        {
                            // Cancel any previous debounce attempts
                            Interlocked.Exchange(
                                ref throttleCts,
                                 new CancellationTokenSource()
                            )
                            .Cancel();

                            // Delay it until user stop typing
                            await Task.Delay(
                                TimeSpan.FromMilliseconds(debounceDelay),
                                throttleCts.Token
                            )

                            // Only run the search when the delay was not cancelled
                            .ContinueWith(async task =>
                            {
                                // Only a real text-changed event triggers a search. The null
                                // argument adds SearchCommand's own 700 ms delay, so a search
                                // starts about 1.7 s after the last keystroke.
                                var eventArgs = f as TextChangedEventArgs;
                                if (eventArgs != null)
                                {
                                    SearchCommand.Execute(null);
                                }
                            },
                            CancellationToken.None,
                            TaskContinuationOptions.OnlyOnRanToCompletion,
                            TaskScheduler.FromCurrentSynchronizationContext()
                            );
                        }
                        catch { }
                    });

                return _searchBarTextChangedCommand;
            }
        }
        private Xamarin.Forms.Command _searchBarTextChangedCommand { get; set; }

        /// <summary>
        /// Uses the same base filter as LoadLocalPatients, then narrows it by each word of the
        /// search text.
        /// </summary>
        public async Task<List<VMPatient>> SearchOffline()
        {
            var patientExecution = _repo.Database.Table<Patient>()
                                        .Where(p => p.ProjectId == App.SelectedProjectId &&
                                         (
                                             SelectedDefaultPracticeId == null || SelectedDefaultPracticeId == Guid.Empty ||
                                             (
                                                 p.DefaultPracticeId == SelectedDefaultPracticeId ||
                                                 (
                                                     p.DefaultPracticeId == null && p.ProfileUsedToDownload == _creds.UserId
                                                 )
                                             )
                                         ) &&
                                         (
                                             // Either privilege exists
                                             p.AppId == App.SelectedProjectId || p.AppId == null
                                         ) &&
                                         (
                                             // Ensure registered patient only
                                             p.MasterPartyId == null
                                         ));

            if (!string.IsNullOrEmpty(SearchText))
            {
                // Split() with no arguments splits on whitespace. Consecutive spaces produce empty
                // terms, and an empty term matches every row because Contains("") is true.
                var terms = SearchText.ToLower().Split();

                // Terms are ANDed, and each term may match any of four fields, compared
                // case-insensitively through ToLower. For example, "jo sm" matches first name
                // "John" with last name "Smith".
                foreach (var term in terms)
                {
                    string tmpTerm = term;
                    patientExecution = patientExecution.Where(x => x.FirstName.ToLower().Contains(tmpTerm) ||
                                                                   x.LastName.ToLower().Contains(tmpTerm) ||
                                                                   x.IdentificationNo.ToLower().Contains(tmpTerm) ||
                                                                   x.PublicIdentifier.ToLower().Contains(tmpTerm));
                }
            }

            // The newest 20 by Datestamp are kept and mapped with more fields than the initial
            // local load.
            var patients = (await patientExecution
                                .OrderByDescending(o => o.Datestamp).Take(20).ToListAsync())
                                .Select(o =>
                                      new VMPatient
                                      {
                                          Id = o.Id,
                                          FirstName = o.FirstName,
                                          LastName = o.LastName,
                                          Dob = o.DOB,
                                          Email = o.Email,
                                          IdentificationNo = o.IdentificationNo,
                                          PublicIdentifier = o.PublicIdentifier,
                                          Photo = o.Photo
                                      })
                    .ToList();


            // The offline total is the capped result count, at most 20.
            TotalOfflinePatientCount = patients.Count;


            return patients;
        }

        /// <summary>
        /// Resets paging to the first server page and refuses to search without internet, showing a
        /// toast and returning an empty list.
        /// </summary>
        public async Task<List<VMPatient>> SearchOnline()
        {
            CurrentListPage = 0;

            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {

                UserDialogs.Instance.Toast("No internet connection available to search online");
                LazyLoad = false;
                return new List<VMPatient>();
            }


            await Task.Factory.StartNew(async () =>
            {
                // Nothing is counted when the filter has no search text.
                currentSearch = PatientFilter.AnySearchField;

                if (string.IsNullOrEmpty(currentSearch))
                    return;

                // Get results required range
                var searchParams = new SearchParams
                {
                    StartCount = CurrentStartCount + (PageCount * CurrentListPage),
                    PageSize = PageCount,
                    SelectedColumns = PatientFilter.FilterColumns,
                    Filters = PatientFilter.GetFilters(),
                    Sort = new PropertySort()
                };

                // A chosen facility, meaning neither null nor the "All Facilities" entry, becomes
                // a DefaultPracticeId equality filter. An existing filter on that column is
                // reused, otherwise one is added, and its value is set to the id's text.
                if (SelectedDefaultPracticeId != null && SelectedDefaultPracticeId != Guid.Empty)
                {
                    var practiceFilt = searchParams.Filters.FirstOrDefault(o => o.ColumnName == nameof(VMPatient.DefaultPracticeId));
                    if (practiceFilt == null)
                    {
                        practiceFilt = new PropertyFilters
                        {
                            ColumnName = nameof(VMPatient.DefaultPracticeId),
                            ValueType = Repository.Models.ValueType.GuidT,
                            WhereExpressionType = WhereExpressionType.Equals,
                            WhereFilterType = 1
                        };
                        searchParams.Filters.Add(practiceFilt);
                    }
                    practiceFilt.FilterValue = SelectedDefaultPracticeId.ToString();
                }

                // Asks the server for the total number of matches using the same parameters as the
                // page request, plus the facility filter.
                var resultCount = await _webApi.PostAsync<int>("api/patient/lazyCount", searchParams, 
                                                               additionalHeaders: new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });

                if (resultCount.Success)
                {
                    TotalOnlinePatientCount = resultCount.Data;
                    sTotalPatientCount = TotalPatientCount.ToString() + " Results";

                    // A page index of 0 is treated as 1. For example, with 35 online, 5 offline
                    // and PageCount 10, 35 > 10 gives 10 + 5 = 15. With 8 online it gives the
                    // total plus one: 8 + 5 + 1 = 14.
                    LoadItemBuffer = TotalOnlinePatientCount > PageCount * (CurrentListPage == 0 ? 1 : CurrentListPage) ? PageCount * (CurrentListPage == 0 ? 1 : CurrentListPage) + TotalOfflinePatientCount : TotalPatientCount + 1;

                    var count = PageCount * CurrentListPage;

                    if (Device.RuntimePlatform == "Android")
                    {
                        // When CurrentListPage is 0, the right side is 0, so the test passes for
                        // any count. On iOS more loading is turned off, and other platforms leave
                        // LazyLoad as it was.
                        LazyLoad = TotalOnlinePatientCount >= (PageCount * CurrentListPage);
                    }
                    else if (Device.RuntimePlatform == "iOS")
                    {
                        LazyLoad = false;
                    }

                    sLoadItemBuffer = LoadItemBuffer.ToString();

                    NoItems = TotalPatientCount == 0;
                }
                else
                    LazyLoad = false;

            });

            // Returns the first page for the current search text, or null when AnySearchField is
            // empty.
            return await LoadPatients();
        }

        /// <summary>
        /// Null or Guid.Empty means no facility filter. Each real change queues SearchCommand on
        /// the main thread with a null argument, so that search waits 700 ms first.
        /// </summary>
        public Guid? SelectedDefaultPracticeId
        {
            get
            {
                return _selectedDefaultPracticeId;
            }
            set
            {
                if (SelectedDefaultPracticeId == value)
                    return;

                _selectedDefaultPracticeId = value;

                Device.BeginInvokeOnMainThread(() => SearchCommand.Execute(null));

                RaisePropertyChanged();
            }

        }
        private Guid? _selectedDefaultPracticeId { get; set; } = null;

        /// <summary>
        /// Toggling clears the current search and reruns SearchCommand at once, without its delay.
        /// When online results are off, the paging callback also turns off LazyLoad.
        /// </summary>
        public bool IncludeOnline
        {
            get
            {
                return includeOnline;
            }
            set
            {
                if (includeOnline == value)
                    return;

                includeOnline = value;
                RaisePropertyChanged();

                currentSearch = null;
                SearchCommand.Execute(true);
            }
        }
        private bool includeOnline = true;
        /// <summary>
        /// Toggling clears the current search and reruns SearchCommand at once. When it is false,
        /// the offline task adds nothing and the offline count stays 0.
        /// </summary>
        public bool IncludeOffline
        {
            get
            {
                return includeOffline;
            }
            set
            {
                if (includeOffline == value)
                    return;

                includeOffline = value;
                RaisePropertyChanged();

                currentSearch = null;
                SearchCommand.Execute(true);
            }
        }
        private bool includeOffline = true;

        /// <summary>
        /// A null argument, as sent from typing or a facility change, waits 700 ms first. Any other
        /// argument searches at once.
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                if (_searchCommand == null)
                    _searchCommand = new Xamarin.Forms.Command(async a =>
                    {
                        if (a == null)
                            await Task.Delay(700);

                        List<VMPatient> patientResults = new List<VMPatient>();

                        try
                        {
                            // Resets both counts and paging flags before the list is cleared, so
                            // the totals describe only this search.
                            TotalOnlinePatientCount = 0;
                            TotalOfflinePatientCount = 0;

                            currentSearch = SearchText;

                            LazyLoad = true;

                            LoadItemBuffer = 10;

                            Patients.Clear();
                            PatientFilter.AnySearchField = SearchText;


                            // The offline and online searches start together. patientResults is
                            // shared: the offline task fills it, the online task uses it to drop
                            // duplicates, and AutoSelect reads it afterwards.
                            var offlineSearchTask = Task.Factory.StartNew(async () =>
                            {
                                if (includeOffline)
                                {
                                    Device.BeginInvokeOnMainThread(() => LazyLoading = true);

                                    patientResults.AddRange(await SearchOffline());

                                    void notifyOfflineLoadingEnded()
                                    {
                                        foreach (var patient in patientResults)
                                        {
                                            // Adds only patients whose Id is not already in the
                                            // list, which guards against overlap with online rows
                                            // added earlier.
                                            if (!Patients.Any(o => ((VMPatient)o).Id == patient.Id))
                                                Patients.Add(patient);
                                        }

                                        LazyLoading = false;

                                        NoItems = TotalPatientCount == 0;
                                    }

                                    Device.BeginInvokeOnMainThread(notifyOfflineLoadingEnded);
                                }

                            });

                            var onlineSearchTask = Task.Factory.StartNew(async () =>
                            {
                                // Online search needs text and the online option; otherwise more
                                // loading is switched off and only offline results show.
                                if (string.IsNullOrEmpty(SearchText))
                                {
                                    LazyLoad = false;
                                    return;
                                }

                                if (!includeOnline)
                                {
                                    LazyLoad = false;
                                    return;
                                }

                                Device.BeginInvokeOnMainThread(() => SearchingOnline = true);

                                var onlinePatientsResults = await SearchOnline();
                                var onlinePatients = onlinePatientsResults;

                                // A left join that keeps only online patients with no Id match in
                                // patientResults, so a patient stored locally is not listed twice.
                                onlinePatients = (from onlinePatient in onlinePatientsResults
                                                  join offline in patientResults on onlinePatient.Id equals offline.Id into g
                                                  from offline in g.DefaultIfEmpty()
                                                  where offline == null
                                                  select onlinePatient).ToList();


                                void notifyLoadingEnded()
                                {
                                    foreach (var patient in onlinePatients)
                                    {
                                        // A second Id check against the list itself also skips
                                        // rows already shown.
                                        if (!Patients.Any(o => ((VMPatient)o).Id == patient.Id))
                                            Patients.Add(patient);
                                    }

                                    SearchingOnline = false;

                                    NoItems = TotalPatientCount == 0;
                                }

                                Device.BeginInvokeOnMainThread(notifyLoadingEnded);

                            });

                            // Unwrap makes WhenAll wait for the async bodies, not just their
                            // start. An exception from either side reaches the catch and shows the
                            // failure toast.
                            await Task.WhenAll(offlineSearchTask.Unwrap(), onlineSearchTask.Unwrap());

                            // AutoSelect is used once. A patient is selected only when the offline
                            // search found exactly one match, and online matches are not
                            // considered.
                            if (AutoSelect)
                            {
                                AutoSelect = false;

                                if (patientResults.Count == 1)
                                {
                                    SelectedPatient = patientResults.FirstOrDefault();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            UserDialogs.Instance.Toast("Failed to search");
                        }
                        finally
                        {

                        }
                    });

                return _searchCommand;
            }
        }
        private System.Windows.Input.ICommand _searchCommand { get; set; } = null;

        /// <summary>
        /// Starts adding a patient by broadcasting a message; other code handles the navigation.
        /// </summary>
        public ICommand AddPatientCommand
        {
            get
            {
                if (_addPatientCommand == null)
                    _addPatientCommand = new Xamarin.Forms.Command(async () =>
                    {
                        GettingThingsReady = true;

                        // Setup consultation
                        List<Guid?> hasConvertToPatientForms = new List<Guid?>();

                        // Only for one hard-coded project id does this look up questionnaire
                        // dependants whose value is "ConvertToPatient". For any other project the
                        // list stays empty and the plain "Selected" message is sent.
                        if (App.SelectedProjectId == new Guid("FF0DA93D-9206-4B43-AC8F-4FCFA24CEC2A"))
                        {
                            // check if the project's questionnaire has convertToPatient
                            var dependants = await _repo.Database.Table<QuestionnaireDependant>().Where(o => o.QuestionValue == "ConvertToPatient").ToListAsync();
                            hasConvertToPatientForms = dependants.Select(o => o.QuestionnaireItemPropertyItemId).ToList();
                        }

                        if (hasConvertToPatientForms.Count > 0)
                        {
                            // Follows the chain from property item to questionnaire item, then to
                            // group, then to category, to find the category holding the
                            // convert-to-patient form.
                            var questionnaireItems = await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(o => hasConvertToPatientForms.Contains(o.Id)).ToListAsync();
                            var convertToPatientFormsItemIds = questionnaireItems.Select(o => o.QuestionnaireItemId).ToList();
                            var groupItems = await _repo.Database.Table<QuestionnaireItem>().Where(o => convertToPatientFormsItemIds.Contains(o.Id)).ToListAsync();
                            var groupIds = groupItems.Select(o => o.QuestionnaireGroupId).ToList();
                            var categoryGroups = await _repo.Database.Table<QuestionnaireGroup>().Where(o => groupIds.Contains(o.Id)).ToListAsync();
                            var categoryIds = categoryGroups.Select(o => o.QuestionnaireCategoryId).ToList();

                            // Sends the first category found, or its default value when none is
                            // found, together with a freshly generated Guid and null for the other
                            // fields.
                            MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedNonLinked", new SelectedConsultationModel(null, null, null, null, categoryIds.FirstOrDefault(), Guid.NewGuid()));
                        }
                        else
                        {
                            // Guid.Empty as the selected id signals that no existing patient was
                            // chosen.
                            MessagingCenter.Instance.Send("PatientSelectedMessage", "Selected", Guid.Empty);
                        }
                    });
                return _addPatientCommand;
            }
        }

        private System.Windows.Input.ICommand _addPatientCommand { get; set; }
    }
}
