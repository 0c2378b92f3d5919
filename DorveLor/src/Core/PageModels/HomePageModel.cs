/*
 * Runs the home screen as a FreshMvvm page model, building grouped tiles, each with a command,
 * from the local SQLite store and from lookups filled when the page initialises. Init loads the
 * banners and then runs InitLoad, while ViewIsAppearing and matching sync events call ViewLoaded.
 * ViewLoaded waits for InitLoaded, builds the tiles with LoadItems and replaces the bound
 * collection on the main thread only when the set of tiles has changed. IsPatientApp decides which
 * tiles are built, and in the staff app each load also runs a cache cleanup whose interval is kept
 * in preferences. LoadItems reads the lookup properties below, so they need values by the time
 * InitLoaded turns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Forms;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap;
using DorveLor.Core.Providers;
using DorveLor.Providers.Interfaces;
using Torretec.Interfaces;
using Microsoft.AppCenter.Crashes;
using Repository.Models.ViewModels;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.Common.Data;
using Xamarin.Essentials;
using SQLiteNetExtensionsAsync.Extensions;

namespace DorveLor.Core.PageModels
{
    public partial class HomePageModel : FreshBasePageModel
    {
        /// <summary>
        /// Services that FreshMvvm passes to the constructor; the repository connection is used for
        /// all local reads, and _patientCreds decides between the patient and staff layouts.
        /// </summary>
        private IShellMasterDetailContainer _shell;
        private IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        private IWebApiComms _webApi;
        private ICredentialService _cred;
        private IAudioService _audio;
        private IFileProvider _fileProvider;
        private IMobileHelper _mobileHelper;
        private ISelectedUser _patientCreds;
        private Torretec.Interfaces.ISyncDataProvider<Torretec.Common.Sync.SyncAction> _sync;

        /// <summary>
        /// Fixed groups, each pairing a Group value with its header, created once per page model
        /// and shared by every tile built across reloads, so renaming one (as LoadItems does with
        /// profileGroup) renames it for all its tiles.
        /// </summary>
        private HomeItemGroup activeConsultationsGroup = new HomeItemGroup(Repository.Models.ViewModels.Group.ActiveConsultations, "Active Consultations");
        private HomeItemGroup profileGroup = new HomeItemGroup(Repository.Models.ViewModels.Group.Profile, "Profile Options");
        private HomeItemGroup screeningGroup = new HomeItemGroup(Repository.Models.ViewModels.Group.Screening, "Screening Options");
        private HomeItemGroup consultationsGroup = new HomeItemGroup(Repository.Models.ViewModels.Group.Consultation, "Care Plan Options");
        private HomeItemGroup settingsGroup = new HomeItemGroup(Repository.Models.ViewModels.Group.Settings, "Other");

        private ObservableCollection<HomeItem> _homeItems;
        private bool _showQRCodePopup;
        private string _qrCodeValue;

        // Running sequence for the home groups that InitLoad builds, one per distinct header.
        private int currentGroupingSequence;
        /// <summary>
        /// Returns the counter's value before the increment, so with the counter at 10 the group
        /// gets 10 and the next call gets 11.
        /// </summary>
        private HomeItemGroup HomeGroupByMobileHeader(string header) => new HomeItemGroup(currentGroupingSequence++, header);

        // The separate questionnaire tiles LoadItems collects through AddSeperateQuestionnaireCategories.
        private List<HomeItem> SeperateQuestionnaireCategoriesHomeItems = new List<HomeItem>();

        /// <summary>
        /// Set by ViewLoaded when it is called before InitLoaded is true, recording that a load was
        /// skipped.
        /// </summary>
        private bool _ReloadPending;

        public bool ReloadPending
        {
            get { return _ReloadPending; }
            set
            {
                // Notifies only on an actual change, so setting the same value again raises
                // nothing.
                if (_ReloadPending != value)
                {
                    _ReloadPending = value;
                    RaisePropertyChanged(nameof(ReloadPending));
                }
            }
        }

        /// <summary>
        /// Only stores the services; no data is read until Init and ViewIsAppearing run.
        /// </summary>
        public HomePageModel(IShellMasterDetailContainer shell,
            IRepoService<SQLite.SQLiteAsyncConnection> repo,
            IWebApiComms webApi,
            ICredentialService cred,
            IAudioService audio,
            IFileProvider fileProvider,
            IMobileHelper mobileHelper,
            ISelectedUser patientCreds,
            ISyncDataProvider<Torretec.Common.Sync.SyncAction> sync)
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cred = cred;
            _audio = audio;
            _fileProvider = fileProvider;
            _mobileHelper = mobileHelper;
            _patientCreds = patientCreds;
            _sync = sync;
        }

        /// <summary>
        /// Loading is raised here and cleared by ViewLoaded once the tiles are on screen, or stays
        /// set if ViewLoaded returns early because InitLoaded is still false.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            Loading = true;
            // The load runs off the UI thread and this handler returns at once; the crash check is
            // awaited first, so ViewLoaded starts only after it.
            Task.Factory.StartNew(async () =>
            {
                // Crashes stuff
                if (await Crashes.HasCrashedInLastSessionAsync())
                {
                    var test = Crashes.GetLastSessionCrashReportAsync();
                }
                await ViewLoaded();
            });
            // Paired with the removal in ViewIsDisappearing, so sync-driven reloads happen only
            // while the page is shown.
            _sync.OnSuccessProcess += _sync_OnSuccessProcess;
        }

        /// <summary>
        /// Reloads only when every condition holds: there are profiles, the action names an
        /// affected id, its action type is 2, its type is "Patient" and that id is one of
        /// UserProfiles. With profiles A and B, a matching action on B reloads, while one on
        /// another id does nothing.
        /// </summary>
        private void _sync_OnSuccessProcess(object sender, Torretec.Interfaces.ISuccessProcessParams e)
        {
            // force reload of patients only if a patient was changed.
            if (UserProfiles != null && UserProfiles.Count > 0 && e.SyncAction.AffectedId.HasValue && ((e.SyncAction.MessageActionType == 2 && e.Type == nameof(Patient) && UserProfiles.Select(d => d.Id).ToList().Contains(e.SyncAction.AffectedId.Value))))
            {
                Task.Factory.StartNew(async () =>
                {
                    await ViewLoaded();
                });
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            _sync.OnSuccessProcess -= _sync_OnSuccessProcess;
        }

        /// <summary>
        /// Builds the tiles and swaps them in on the main thread, then, in the staff app only, runs
        /// the cache cleanup; the cleanup starts after the swap is posted, not after it has run.
        /// </summary>
        public async Task ViewLoaded()
        {
            // Until InitLoad has filled the lookups, LoadItems would read null lists, so the call
            // is skipped and the skip is recorded.
            if (!InitLoaded)
            {
                ReloadPending = true;
                return;
            }
            var items = await LoadItems();

            // HomeItems is bound to the view, so it is compared and replaced on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                var newItems = false;

                if (HomeItems == null)
                    newItems = true;
                else
                {
                    foreach (var item in items)
                    {
                        // Tiles are matched by group name plus title; any new pair means the list
                        // changed.
                        var exists = HomeItems.FirstOrDefault(o => o.Group.Name == item.Group.Name && o.Title == item.Title);
                        if (exists == null)
                            // new one to the list
                            newItems = true;
                    }

                    // remove items that no longer there
                    foreach (var item in HomeItems.ToList())
                    {
                        // Any old pair missing from the new list also counts as a change. For
                        // example, an old Profile/"My Details" and a new Profile/"Add Profile" are
                        // flagged by both loops.
                        var exists = items.FirstOrDefault(o => o.Group.Name == item.Group.Name && o.Title == item.Title);

                        if (exists == null)
                            newItems = true;
                    }
                }
                // Without a change the existing collection and its tile objects are kept, so a
                // tile differing only in icon, colour or command is not replaced.
                if (newItems)
                    HomeItems = new ObservableCollection<HomeItem>(items);
                // Cleared whether or not the collection was replaced.
                Loading = false;
            });

            // The patient app never runs the cleanup from here.
            if (!_patientCreds.IsPatientApp)
            {
                await CleanupCache();
            }
        }

        /// <summary>
        /// Builds the home tiles from the lookups InitLoad filled, with the tile builders of this
        /// class. The patient app lists the user's profiles, their open consultations, the
        /// consultation types and the separate questionnaires with their saved entries; the staff
        /// app lists the patient actions and the separate questionnaire groups. The settings tiles
        /// come last in both.
        /// </summary>
        private async Task<List<HomeItem>> LoadItems()
        {
            // The order of adding matters only inside a group, since the list is sorted by group
            // order through SortDescriptors.
            var newItems = new List<HomeItem>();
            // Read on each load from the application resources and used for the highlighted tiles.
            var accentColor = (Color)Application.Current.Resources["AccentColor"];
            var userId = _cred.UserId;
            var projectId = App.SelectedProjectId;

            if (_patientCreds.IsPatientApp)
            {
                // Renaming the shared group here changes the header of every tile that uses it.
                profileGroup.Name = ProjectSpecificSettings.ProfileOptionsGroupName;

                // The user's own profile and the profiles downloaded with it, in the selected
                // project or in none.
                UserProfiles = await _repo.Database.Table<Patient>().Where(o => (o.Id == userId || o.ProfileUsedToDownload == (Guid?)userId) && (o.AppId == projectId || o.AppId == null)).ToListAsync();
                // These ids scope the consultation and questionnaire queries below.
                var patientIds = UserProfiles.Select(o => o.Id).ToList();

                newItems.AddRange(UserProfiles.Select(CreateProfileItem));
                // OpenMyDetails opens the user's own details until they exist, and a new profile after.
                newItems.Add(new HomeItem { Title = UserProfiles.Any(o => o.Id == userId) ? "Add Profile" : "My Details", FAIcon = "\uf234", Group = profileGroup, BackgroundColor = accentColor, Command = new Command(OpenMyDetails) });
                if (!ProjectSpecificSettings.HideQRCodeHomePage)
                    newItems.Add(new HomeItem { Title = "QR Code", FAIcon = "\uf029", Group = profileGroup, Command = new Command(ScanQRCodeMethod) });
                if (!ProjectSpecificSettings.HideHistory)
                    newItems.Add(new HomeItem { Title = "Consultation History", FAIcon = "\uf1da", Group = profileGroup, Command = new Command(OpenConsultationHistory) });
                if (!string.IsNullOrEmpty(ProjectSpecificSettings.EducationArticlesUrl))
                    newItems.Add(new HomeItem { Title = ProjectSpecificSettings.EducationArticlesTitle, FAIcon = "\uf19d", Group = profileGroup, BackgroundColor = accentColor, Command = new Command(OpenEducationArticles) });

                // Open consultations of these profiles, newest first.
                var activeWorkflows = ActiveWorkflows;
                // The second argument asks the extension library to load the children of each
                // consultation recursively, so the built tiles can read related rows.
                var activeConsultations = await _repo.Database.GetAllWithChildrenAsync<Consultation>(o => patientIds.Contains(o.PatientId) && activeWorkflows.Contains(o.WorkFlowId), true);
                newItems.AddRange(activeConsultations.OrderByDescending(o => o.Datestamp).Select(CreateActiveConsultationItem));

                // Consultation types with a group label get a group of their own, numbered after
                // the fixed groups.
                var currentSequence = (int)Repository.Models.ViewModels.Group.Settings + 1;
                var consultationTypeGroups = new List<HomeItemGroup>();
                foreach (var consultationType in ConsultationTypes.Where(o => !string.IsNullOrEmpty(o.GroupLabel)))
                {
                    // Only the first consultation type with a given label creates the group; later
                    // ones with the same label reuse it.
                    if (!consultationTypeGroups.Any(g => g.Name == consultationType.GroupLabel))
                        consultationTypeGroups.Add(CreateConsultationTypeGroup(consultationType, ref currentSequence));
                }
                // A type without MobileNavIcon gets the primary tile builder and one with an icon
                // the secondary builder; both get the label groups to place the tile.
                newItems.AddRange(ConsultationTypes.Select(o => string.IsNullOrEmpty(o.MobileNavIcon) ? CreateConsultationTypeHomeItem(o, consultationTypeGroups) : CreateConsultationTypeSecondaryHomeItem(o, consultationTypeGroups)));

                // Saved entries of the separate questionnaires, linked to these profiles directly
                // or through one of their consultations.
                var seperateGroupIds = SeperateGroupIds;
                // Ids are cast to Guid? so they can be matched against the nullable ConsultationId
                // of answers.
                var patientConsultationIds = (await _repo.Database.Table<Consultation>().Where(o => patientIds.Contains(o.PatientId)).ToListAsync()).Select(o => (Guid?)o.Id).ToList();
                // The group id filter runs in the database, then the profile and consultation
                // filter runs in memory, then the join pairs each answer with its category by
                // group id, giving one row per matching category.
                var patientAnswers = (await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.QuestionnaireGroupId != null && seperateGroupIds.Contains(o.QuestionnaireGroupId)).ToListAsync())
                    .Where(o => (o.PartyId != null && patientIds.Contains(o.PartyId.Value)) || (o.ConsultationId != null && patientConsultationIds.Contains(o.ConsultationId)))
                    .Join(SeperateQuestionnaireCategories, answer => answer.QuestionnaireGroupId, cat => (Guid?)cat.Grp.Id, (answer, cat) => new { answer, cat }).ToList();

                // A single-entry questionnaire that already has its entry gets no tile to add
                // another; a repeated one gets an add tile and one tile per saved entry.
                var excludeAddIfInstanceExists = patientAnswers.Where(o => IsSingleInstanceCategory(o.cat)).Select(o => o.cat.Grp.Id).Distinct().ToList();
                // Reset on each load because AddSeperateQuestionnaireCategories appends to this
                // list.
                SeperateQuestionnaireCategoriesHomeItems = new List<HomeItem>();
                // Ordered by category sequence, then by group sequence within it.
                foreach (var category in SeperateQuestionnaireCategories.Where(o => IsNotExcluded(o, excludeAddIfInstanceExists)).OrderBy(o => o.Sequence).ThenBy(o => o.Grp.Sequence))
                {
                    AddSeperateQuestionnaireCategories(category);
                    // Multiple is nullable, so only an explicit true adds the extra tile; null
                    // counts as single.
                    if (category.Grp.Multiple == true)
                        SeperateQuestionnaireCategoriesHomeItems.Add(CreateQuestionnaireHomeItem(category));
                }
                newItems.AddRange(SeperateQuestionnaireCategoriesHomeItems);

                // Only entries of repeated questionnaires get their own tile.
                var multiInstanceAnswers = patientAnswers.Where(o => o.cat.Grp.Multiple == true).ToList();
                var multiInstanceAnswerIds = multiInstanceAnswers.Select(o => o.answer.Id).ToList();
                // One query loads the property answers for all these entries, and they are split
                // per entry in the loop below.
                var identifierAnswers = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(o => multiInstanceAnswerIds.Contains(o.QuestionnaireGroupAnswerId)).ToListAsync();
                var multiInstanceIdentifiers = new Dictionary<Guid, string>();
                foreach (var o in multiInstanceAnswers)
                {
                    // Entries with no identifier, or an empty one, are left out of the dictionary,
                    // and CreateMultiInstanceHomeItem gets no key for them.
                    var identifier = GetMultiInstanceIdentifier(o.cat, identifierAnswers.Where(a => a.QuestionnaireGroupAnswerId == o.answer.Id), MultiInstanceGroupWithIdentifier);
                    if (!string.IsNullOrEmpty(identifier))
                        multiInstanceIdentifiers[o.answer.Id] = identifier;
                }
                // Entry tiles follow category and group order, with the newest saved entry first
                // within a group.
                newItems.AddRange(multiInstanceAnswers.OrderBy(o => o.cat.Sequence).ThenBy(o => o.cat.Grp.Sequence).ThenByDescending(o => o.answer.Datestamp).Select(o => CreateMultiInstanceHomeItem(o.answer, o.cat, multiInstanceIdentifiers)));
            }
            else
            {
                // With a display name of "Client" the header becomes "Client Options".
                profileGroup.Name = App.PatientDisplayName + " Options";

                // Without custom add forms one generic add tile is shown, otherwise one per form.
                if (CustomAddPatientGroups.Count == 0)
                    newItems.Add(new HomeItem { Title = "Add " + App.PatientDisplayName, FAIcon = "\uf234", Group = profileGroup, BackgroundColor = accentColor, Command = new Command(OpenNewPatient) });
                else
                    newItems.AddRange(SeperateQuestionnaireCategories.Where(IsCustomAddPatientCategory).OrderBy(o => o.Sequence).ThenBy(o => o.Grp.Sequence).Select(CreateCustomAddPatientItem));

                // The search tile is added in every staff layout.
                newItems.Add(new HomeItem { Title = App.PatientDisplayName + " Search", FAIcon = "\uf002", Group = profileGroup, Command = new Command(OpenPatientSearch) });
                // Shown only when the current configuration environment has this flag set.
                if (DorveLor.Bootstrap.Constants.Constants.CurrentAppConfigEnvironment.IsFord)
                    newItems.Add(new HomeItem { Title = "Scheduled Consultations", FAIcon = "\uf4ff", Group = profileGroup, Command = new Command(OpenScheduledConsultations) });
                // Requires a user permission entry for Bookings; its rights are not checked here.
                if (App.UserPermissionWithRights.Any(o => o.Permission == Repository.PermissionList.Bookings))
                    newItems.Add(new HomeItem { Title = "Scheduled Bookings", FAIcon = "\uf133", Group = profileGroup, Command = new Command(OpenScheduledBookings) });
                // The scanner tiles appear only when the project setting turns them on.
                if (ProjectSpecificSettings.ScanQRCode)
                    newItems.Add(new HomeItem { Title = "Scan QR Code", FAIcon = "\uf029", Group = profileGroup, Command = new Command(OpenScanQRCode) });
                if (ProjectSpecificSettings.ScanBarcode)
                    newItems.Add(new HomeItem { Title = "Bar Code", FAIcon = "\uf02a", Group = profileGroup, Command = new Command(OpenPatientListScanner) });

                // One tile per separate questionnaire, under the group of its header.
                newItems.AddRange(SeperateQuestionnaireCategories.Where(IsHomeItemCategory).OrderBy(o => o.Sequence).ThenBy(o => o.Grp.Sequence).Select(o => new HomeItem
                {
                    Title = o.ButtonText,
                    FAIcon = "\uf055",
                    Group = SeperateQuestionnaireCategoriesHomeGroups.First(g => g.Name == o.MobileGroupHeader),
                    BackgroundColor = accentColor,
                    Command = CreateNonLinkedQuestionnaireCommand(o)
                }));
            }

            // Settings tiles come last, each hidden by its own project setting.
            if (!ProjectSpecificSettings.HideTutorial)
                newItems.Add(new HomeItem { Title = "Tutorial", FAIcon = "\uf059", Group = settingsGroup, Command = new Command(OpenTutorial) });
            // Each of these tiles is added unless its own Hide setting is on, so any of them can
            // be hidden alone.
            if (!ProjectSpecificSettings.HidePrivacyPolicyHomePage)
                newItems.Add(new HomeItem { Title = "Privacy Policy", FAIcon = "\uf21b", Group = settingsGroup, Command = new Command(OpenPrivacyPolicy) });
            if (!ProjectSpecificSettings.HidePaymentMethods)
                newItems.Add(new HomeItem { Title = "Payment Methods", FAIcon = "\uf09d", Group = settingsGroup, Command = new Command(OpenPaymentMethods) });
            if (!ProjectSpecificSettings.HideSettingsHomePage)
                newItems.Add(new HomeItem { Title = "Settings", FAIcon = "\uf013", Group = settingsGroup, Command = new Command(OpenSettings) });

            // The caller compares this list with HomeItems rather than adding it directly.
            return newItems;
        }

        /// <summary>
        /// Runs two independent cleanups, each at most once per its own number of days, with the
        /// time of the last run kept in preferences.
        /// </summary>
        public async Task CleanupCache()
        {
            // When no run is stored, the default places the last run one full period back, so the
            // first call clears at once.
            var yesterday = DateTime.Now.AddDays(ProjectSpecificSettings.ClearDataOlderThanDays * -1);
            // The stored value is the time of the last run, read as a DateTime.
            var lastClearDataOlderThanDays = Preferences.Get("lastClearDataOlderThanDays", yesterday);
            // With the setting at 7 and a run on day 0, the next run happens on the first call
            // after day 7.
            if (DateTime.Now > lastClearDataOlderThanDays.AddDays(ProjectSpecificSettings.ClearDataOlderThanDays))
            {
                // Clear cache older than days setting
                Preferences.Set("lastClearDataOlderThanDays", DateTime.Now);
                // The cutoff is measured from the last run, not from now: a run on day 8 after one
                // on day 0 clears data older than day -7, and a first run clears data older than
                // two periods back.
                var cacheClearResults = await CacheHelper.ClearCache(_repo, _cred.UserId, lastClearDataOlderThanDays.AddDays(ProjectSpecificSettings.ClearDataOlderThanDays * -1), true);
                // Scheduled bookings are cleared with the same user and cutoff.
                await CacheHelper.ClearCacheScheduledBooking(_repo, _cred.UserId, lastClearDataOlderThanDays.AddDays(ProjectSpecificSettings.ClearDataOlderThanDays * -1));
            }
            
            // Same scheme as above with its own key and its own number of days.
            var clearClearCompletedDataOlderThanDays = Preferences.Get("lastClearCompletedDataOlderThanDays", DateTime.Now.AddDays(ProjectSpecificSettings.ClearCompletedDataOlderThanDays * -1));
            if (DateTime.Now > clearClearCompletedDataOlderThanDays.AddDays(ProjectSpecificSettings.ClearCompletedDataOlderThanDays))
            { 
                // Clear completed cache older than days setting
                Preferences.Set("lastClearCompletedDataOlderThanDays", DateTime.Now);
                // Same cutoff rule as the first block, measured back from the last run of this
                // cleanup.
                var cacheClearResults = await CacheHelper.ClearCache(_repo, _cred.UserId, clearClearCompletedDataOlderThanDays.AddDays(ProjectSpecificSettings.ClearCompletedDataOlderThanDays * -1), true, true);
                await CacheHelper.ClearCacheScheduledBooking(_repo, _cred.UserId, clearClearCompletedDataOlderThanDays.AddDays(ProjectSpecificSettings.ClearCompletedDataOlderThanDays * -1));
            }
        }

        /// <summary>
        /// Starts true so the page shows as loading until the first tiles arrive.
        /// </summary>
        private bool _Loading = true;
        public bool Loading
        {
            get { return _Loading; }
            set
            {
                if (_Loading != value)
                {
                    _Loading = value;
                    RaisePropertyChanged(nameof(Loading));
                }
            }
        }

        /// <summary>
        /// Guards ViewLoaded; until it is true, loads are skipped and marked in ReloadPending.
        /// </summary>
        private bool _InitLoaded;
        public bool InitLoaded
        {
            get { return _InitLoaded; }
            set
            {
                if (_InitLoaded != value)
                {
                    _InitLoaded = value;
                    RaisePropertyChanged(nameof(InitLoaded));
                }
            }
        }

        /// <summary>
        /// True when the project has an emergency number configured, read on each get.
        /// </summary>
        public bool SOSEnabled
        {
            get
            {
                return !string.IsNullOrEmpty(ProjectSpecificSettings.EmergencyNumber);
            }
        }

        /// <summary>
        /// Filled only in the patient branch of LoadItems; sync events compare their affected id
        /// with these ids.
        /// </summary>
        private List<Patient> _UserProfiles = new List<Patient>();
        public List<Patient> UserProfiles
        {
            get { return _UserProfiles; }
            set
            {
                // Lists are compared by reference, so any new list notifies even with the same
                // content.
                if (!Equals(UserProfiles, value))
                {
                    _UserProfiles = value;
                    // UserProfileOptions is computed from this list, so its change is raised too.
                    RaisePropertyChanged(nameof(UserProfileOptions));
                    RaisePropertyChanged(nameof(UserProfiles));
                }
            }
        }

        /// <summary>
        /// Maps each profile id to "FirstName LastName", built in name order on every get; null
        /// when there is no profile list.
        /// </summary>
        public Dictionary<Guid, string> UserProfileOptions
        {
            get
            {
                if (UserProfiles == null) return null;

                return UserProfiles.Select(o => new { Id = o.Id, Display = $"{o.FirstName} {o.LastName}" })
                    .OrderBy(o => o.Display)
                    .ToDictionary(o => o.Id, i => i.Display);
            }
        }

        /// <summary>
        /// Tells the bound list to order tiles by their group's SortOrder, ascending.
        /// </summary>
        ObservableCollection<SortDescriptorBase> sortDescriptors = new ObservableCollection<SortDescriptorBase>(new List<SortDescriptorBase>
        {
            new PropertySortDescriptor() { PropertyName = "Group.SortOrder", SortOrder = SortOrder.Ascending },
            new PropertySortDescriptor() { PropertyName = "Group.SortOrder", SortOrder = SortOrder.Ascending },
        });
        public ObservableCollection<SortDescriptorBase> SortDescriptors
        {
            get
            {
                return this.sortDescriptors;
            }
            set
            {
                if (this.sortDescriptors != value)
                {
                    this.sortDescriptors = value;
                    this.RaisePropertyChanged("SortDescriptors");
                }
            }
        }

        /// <summary>
        /// Banners load before InitLoad starts, and the banner handler is attached after that first
        /// load, so later banner updates reload them off the UI thread.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            Loading = true;
            Task.Factory.StartNew(async () =>
            {
                await LoadBannersOnMainThread();
                _patientCreds.OnBannersUpdated += (e, o) =>
                {
                    Task.Factory.StartNew(async () =>
                    {
                        await LoadBannersOnMainThread();
                    });
                };
                await InitLoad();
            });
        }

        /// <summary>
        /// Lookup lists that InitLoad fills and LoadItems reads; like the others, the setter
        /// compares by reference, so only a new instance raises a change.
        /// </summary>
        private List<SeperateQuestionnaireCategories> _SeperateQuestionnaireCategories;
        public List<SeperateQuestionnaireCategories> SeperateQuestionnaireCategories
        {
            get { return _SeperateQuestionnaireCategories; }
            set
            {
                if (!Equals(SeperateQuestionnaireCategories, value))
                {
                    _SeperateQuestionnaireCategories = value;
                    RaisePropertyChanged(nameof(SeperateQuestionnaireCategories));
                }
            }
        }

        /// <summary>
        /// Used in LoadItems to limit the saved answers query to these questionnaire groups.
        /// </summary>
        private List<Guid?> _SeperateGroupIds;
        public List<Guid?> SeperateGroupIds
        {
            get { return _SeperateGroupIds; }
            set
            {
                if (!Equals(SeperateGroupIds, value))
                {
                    _SeperateGroupIds = value;
                    RaisePropertyChanged(nameof(SeperateGroupIds));
                }
            }
        }

        /// <summary>
        /// Workflow ids that make a consultation count as open in LoadItems.
        /// </summary>
        private List<int> _ActiveWorkflows;
        public List<int> ActiveWorkflows
        {
            get { return _ActiveWorkflows; }
            set
            {
                if (!Equals(ActiveWorkflows, value))
                {
                    _ActiveWorkflows = value;
                    RaisePropertyChanged(nameof(ActiveWorkflows));
                }
            }
        }

        private List<Guid> _SingleInstances;
        public List<Guid> SingleInstances
        {
            get { return _SingleInstances; }
            set
            {
                if (!Equals(SingleInstances, value))
                {
                    _SingleInstances = value;
                    RaisePropertyChanged(nameof(SingleInstances));
                }
            }
        }

        private Dictionary<Guid, bool> _QuestionnaireCategories;
        public Dictionary<Guid, bool> QuestionnaireCategories
        {
            get { return _QuestionnaireCategories; }
            set
            {
                if (!Equals(this.QuestionnaireCategories, value))
                {
                    _QuestionnaireCategories = value;
                    RaisePropertyChanged(nameof(this.QuestionnaireCategories));
                }
            }
        }

        /// <summary>
        /// Every consultation type here gets a tile in the patient app, and those with a group
        /// label also get a group.
        /// </summary>
        private List<ConsultationType> _ConsultationTypes;
        public List<ConsultationType> ConsultationTypes
        {
            get { return _ConsultationTypes; }
            set
            {
                if (!Equals(ConsultationTypes, value))
                {
                    _ConsultationTypes = value;
                    RaisePropertyChanged(nameof(ConsultationTypes));
                }
            }
        }

        /// <summary>
        /// Passed to GetMultiInstanceIdentifier to work out each repeated entry's label.
        /// </summary>
        private List<MultiInstanceGroupWithIdentifier> _MultiInstanceGroupWithIdentifier;
        public List<MultiInstanceGroupWithIdentifier> MultiInstanceGroupWithIdentifier
        {
            get { return _MultiInstanceGroupWithIdentifier; }
            set
            {
                if (!Equals(this.MultiInstanceGroupWithIdentifier, value))
                {
                    _MultiInstanceGroupWithIdentifier = value;
                    RaisePropertyChanged(nameof(MultiInstanceGroupWithIdentifier));
                }
            }
        }

        /// <summary>
        /// Groups that the staff tiles look up by header name; every header in use must be present.
        /// </summary>
        private List<HomeItemGroup> _SeperateQuestionnaireCategoriesHomeGroups;
        public List<HomeItemGroup> SeperateQuestionnaireCategoriesHomeGroups
        {
            get { return _SeperateQuestionnaireCategoriesHomeGroups; }
            set
            {
                if (!Equals(SeperateQuestionnaireCategoriesHomeGroups, value))
                {
                    _SeperateQuestionnaireCategoriesHomeGroups = value;
                    RaisePropertyChanged(nameof(SeperateQuestionnaireCategoriesHomeGroups));
                }
            }
        }

        private List<Guid?> _LookupGroupsToLoad;
        public List<Guid?> LookupGroupsToLoad
        {
            get { return _LookupGroupsToLoad; }
            set
            {
                if (!Equals(LookupGroupsToLoad, value))
                {
                    _LookupGroupsToLoad = value;
                    RaisePropertyChanged(nameof(LookupGroupsToLoad));
                }
            }
        }

        private List<Guid> _SpAppReviewGroupIds;
        public List<Guid> SpAppReviewGroupIds
        {
            get { return _SpAppReviewGroupIds; }
            set
            {
                if (!Equals(SpAppReviewGroupIds, value))
                {
                    _SpAppReviewGroupIds = value;
                    RaisePropertyChanged(nameof(SpAppReviewGroupIds));
                }
            }
        }

        private List<Tuple<Guid, int>> _SpAppReviewHoursPerGroup;
        public List<Tuple<Guid, int>> SpAppReviewHoursPerGroup
        {
            get { return _SpAppReviewHoursPerGroup; }
            set
            {
                if (!Equals(SpAppReviewHoursPerGroup, value))
                {
                    _SpAppReviewHoursPerGroup = value;
                    RaisePropertyChanged(nameof(SpAppReviewHoursPerGroup));
                }
            }
        }

        private List<Guid> _SpAppReviewItemIds;
        public List<Guid> SpAppReviewItemIds
        {
            get { return _SpAppReviewItemIds; }
            set
            {
                if (!Equals(SpAppReviewItemIds, value))
                {
                    _SpAppReviewItemIds = value;
                    RaisePropertyChanged(nameof(SpAppReviewItemIds));
                }
            }
        }

        private List<Guid> _SpAppReviewItemPropertyItemIds;
        public List<Guid> SpAppReviewItemPropertyItemIds
        {
            get { return _SpAppReviewItemPropertyItemIds; }
            set
            {
                if (!Equals(SpAppReviewItemPropertyItemIds, value))
                {
                    _SpAppReviewItemPropertyItemIds = value;
                    RaisePropertyChanged(nameof(SpAppReviewItemPropertyItemIds));
                }
            }
        }

        private Dictionary<Guid, List<QuestionnaireDependant>> _SeperateQuestionnaireCategoriesDependants;
        public Dictionary<Guid, List<QuestionnaireDependant>> SeperateQuestionnaireCategoriesDependants
        {
            get { return _SeperateQuestionnaireCategoriesDependants; }
            set
            {
                if (!Equals(SeperateQuestionnaireCategoriesDependants, value))
                {
                    _SeperateQuestionnaireCategoriesDependants = value;
                    RaisePropertyChanged(nameof(SeperateQuestionnaireCategoriesDependants));
                }
            }
        }

        private Dictionary<Guid, List<QuestionnaireDependant>> _SeperateQuestionnaireGroupDependants;
        public Dictionary<Guid, List<QuestionnaireDependant>> SeperateQuestionnaireGroupDependants
        {
            get { return _SeperateQuestionnaireGroupDependants; }
            set
            {
                if (!Equals(SeperateQuestionnaireGroupDependants, value))
                {
                    _SeperateQuestionnaireGroupDependants = value;
                    RaisePropertyChanged(nameof(SeperateQuestionnaireGroupDependants));
                }
            }
        }

        private List<Guid> _AppConsultationTypes;
        public List<Guid> AppConsultationTypes
        {
            get { return _AppConsultationTypes; }
            set
            {
                if (!Equals(AppConsultationTypes, value))
                {
                    _AppConsultationTypes = value;
                    RaisePropertyChanged(nameof(AppConsultationTypes));
                }
            }
        }

        /// <summary>
        /// Starts empty, so the staff app shows the generic add tile until a list with entries is
        /// assigned.
        /// </summary>
        private List<Guid> _CustomAddPatientGroups = new List<Guid>();
        public List<Guid> CustomAddPatientGroups
        {
            get { return _CustomAddPatientGroups; }
            set
            {
                if (!Equals(CustomAddPatientGroups, value))
                {
                    _CustomAddPatientGroups = value;
                    RaisePropertyChanged(nameof(CustomAddPatientGroups));
                }
            }
        }

        private List<Guid> _SeperatePatientGroups = new List<Guid>();
        public List<Guid> SeperatePatientGroups
        {
            get { return _SeperatePatientGroups; }
            set
            {
                if (!Equals(SeperatePatientGroups, value))
                {
                    _SeperatePatientGroups = value;
                    RaisePropertyChanged(nameof(SeperatePatientGroups));
                }
            }
        }

        private ObservableCollection<Banner> _Banners = new ObservableCollection<Banner>();

        // The banners are fetched on the caller's thread and set on the main thread, where the bound views read them.
        private async Task LoadBannersOnMainThread()
        {
            // A new collection is built so that assigning it passes the reference check in the
            // setter and notifies the view.
            var banners = new ObservableCollection<Banner>(await _patientCreds.GetBanners(_repo));
            Device.BeginInvokeOnMainThread(() => Banners = banners);
        }

        public ObservableCollection<Banner> Banners
        {
            get { return _Banners; }
            set
            {
                if (!Equals(Banners, value))
                {
                    _Banners = value;
                    RaisePropertyChanged(nameof(Banners));
                }
            }
        }

        /// <summary>
        /// Matches the lower-cased name against a fixed list and returns the first hit in that
        /// order, so "Cardiac anxiety" gives the anxiety icon. A name with none of the words gives
        /// null, and a null name throws.
        /// </summary>
        private string GetIcon(Guid id, string name)
        {
            if (name.ToLower().Contains("anxiety"))
                return "em_icon_anxiety";
            else if (name.ToLower().Contains("cardiac"))
                return "em_icon_cardiac";
            else if (name.ToLower().Contains("covid"))
                return "em_icon_covid";
            else if (name.ToLower().Contains("depression"))
                return "em_icon_depression";

            return null;
        }
    }
}
