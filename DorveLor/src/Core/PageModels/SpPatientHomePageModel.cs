/*
 * Drives the home page for the selected person. When the page appears, IsLatestData runs the first
 * time a person is shown; otherwise LoadData reloads from the local database. IsLatestData
 * compares local datestamps with the server's, queues download sync actions and runs them, then
 * calls LoadData. LoadData has LoadItems build the tiles, then swaps HomeItems on the main thread
 * only when the tile set changed or a reload is forced. LoadItems reads lookups that InitLoad
 * fills and uses the fixed groups the constructor creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using Repository;
using FreshMvvm;

using SQLite;
using Newtonsoft.Json;

using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.Common.Data;

using Xamarin.Essentials;
using Xamarin.Forms;

using Plugin.LocalNotifications;

using Acr.UserDialogs;

using Torretec.Interfaces;

using CYVOVAN.Core.Models.Mobile;


using DorveLor.Core.Pages;
using DorveLor.Core.Navigation;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.Helpers;

using Repository.Models.ViewModels;



using MainMasterPageModel = DorveLor.Core.PageModels.MainMasterPageModel;


using Torretec.Common.Sync;
using SQLiteNetExtensionsAsync.Extensions;


using ConstantsMobile = DorveLor.Bootstrap.Constants.Constants;

using QuestionnaireGroup = CYVOVAN.Core.Models.Mobile.QuestionnaireGroup;
using QuestionnaireGroupAnswer = CYVOVAN.Core.Models.Mobile.QuestionnaireGroupAnswer;


namespace DorveLor.Core.PageModels
{
	public partial class SpPatientHomePageModel :FreshBasePageModel
	{
		/// <summary>
		/// Services from the constructor. _patientCreds holds SelectedPersonId and
		/// LatestPatientChecked, and those two decide whether appearing checks the server.
		/// </summary>
		private IShellMasterDetailContainer _shell;
        private IRepoService<SQLiteAsyncConnection> _repo;
        private IWebApiComms _webApi;
        private ICredentialService _cred;
        private IAudioService _audio;
        private IFileProvider _fileProvider;
        private IMobileHelper _mobileHelper;
        private DorveLor.Providers.Interfaces.ISelectedUser _patientCreds;
        private ISyncDataProvider<SyncAction> _sync;

        /// <summary>
        /// Built in the constructor: tiles are sorted by their group's SortOrder, ascending.
        /// </summary>
        private ObservableCollection<SortDescriptorBase> sortDescriptors;
        /// <summary>
        /// Fixed tile groups. The first constructor argument is the group's sequence, so groups
        /// created in LoadItems must number past these.
        /// </summary>
        private HomeItemGroup activeConsultationsGroup;
        private HomeItemGroup reviewRequiredGroup;
        private HomeItemGroup profileGroup;
        private HomeItemGroup screeningGroup;
        private HomeItemGroup consultationsGroup;
        private HomeItemGroup settingsGroup;

        private List<SeperateQuestionnaireCategories> _seperateQuestionnaireCategories, _seperatePatientCategories;
        private List<Guid?> _seperateGroupIds, _lookupGroupsToLoad;
        private List<int> _activeWorkflows;
        private List<Guid> _singleInstances, _spAppReviewGroupIds, _spAppReviewItemIds, _spAppReviewItemPropertyItemIds;
        private Dictionary<Guid, bool> _questionnaireCategories;
        private List<ConsultationType> _consultationTypes;
        private List<MultiInstanceGroupWithIdentifier> _multiInstanceGroupWithIdentifier;
        private List<HomeItemGroup> _seperateQuestionnaireCategoriesHomeGroups;
        private List<Tuple<Guid, int>> _spAppReviewHoursPerGroup;
        private Dictionary<Guid, List<QuestionnaireDependant>> _seperateQuestionnaireCategoriesDependants, _seperateQuestionnaireGroupDependants;
        private ObservableCollection<DorveLor.Core.Providers.Banner> _banners;
        private ObservableCollection<HomeItem> _homeItems;
        private bool _showQRCodePopup;
        private string _qrCodeValue;

        // Running sequence for the home groups that InitLoad builds, one per distinct header.
        private int currentGroupingSequence;
        /// <summary>
        /// Post-increment hands out the current sequence and then advances it, so starting from 7,
        /// two calls give groups 7 and 8.
        /// </summary>
        private HomeItemGroup CreateGroup(string header) => new HomeItemGroup(currentGroupingSequence++, header);

        #region Commmands

        /// <summary>
        /// Like the other bindable properties below, the setter returns early when the value has
        /// not changed, so bound views only get real changes.
        /// </summary>
        public bool ReloadPending
        {
            get { return _reloadPending; }
            set
            {
                if (_reloadPending == value)
                    return;
                _reloadPending = value;
                RaisePropertyChanged();
            }
        }
        bool _reloadPending;

		#endregion

        /// <summary>
        /// Only stores the services and creates the sort rules, fixed groups and an empty banner
        /// list. No data is read until the view appears.
        /// </summary>
        public SpPatientHomePageModel(
            IShellMasterDetailContainer shell,
            IRepoService<SQLiteAsyncConnection> repo,
            IWebApiComms webApi,
            ICredentialService cred,
            IAudioService audio,
            IFileProvider fileProvider,
            IMobileHelper mobileHelper,
            DorveLor.Providers.Interfaces.ISelectedUser patientCreds,
            ISyncDataProvider<SyncAction> sync)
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
            
            sortDescriptors = new ObservableCollection<SortDescriptorBase>(new List<SortDescriptorBase>{
                new PropertySortDescriptor { PropertyName = "Group.SortOrder", SortOrder = SortOrder.Ascending},
                new PropertySortDescriptor { PropertyName = "Group.SortOrder", SortOrder = SortOrder.Ascending}
            });

            // Active and review groups share 0. Profile, screening, care plan and other follow as
            // 1 to 4, and labelled consultation-type groups in LoadItems start at 5.
            activeConsultationsGroup = new HomeItemGroup(0, "Active Consultations");
            reviewRequiredGroup = new HomeItemGroup(0, "Review Required");
            profileGroup = new HomeItemGroup(1, "Profile Options");
            screeningGroup = new HomeItemGroup(2, "Screening Options");
            consultationsGroup = new HomeItemGroup(3, "Care Plan Options");
            settingsGroup = new HomeItemGroup(4, "Other");
            _banners = new ObservableCollection<DorveLor.Core.Providers.Banner>();
        }

        /// <summary>
        /// Order on each appearing: reset the upload display, check the server or reload, load
        /// banners, then record the person as checked.
        /// </summary>
        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Clears progress left over from a previous sync before any new check starts.
            UploadPerc = 0;
            UploadProgress = null;
            // Example: the page last showed person A and now shows B. LatestPatientChecked is A,
            // which differs from B, so IsLatestData runs. Showing B again later goes straight to a
            // forced LoadData.
            if (_patientCreds.LatestPatientChecked == null || _patientCreds.LatestPatientChecked != _patientCreds.SelectedPersonId)
                await IsLatestData();
            else
                await LoadData(true);
            await LoadBannersAsync();
            // Set only after both loads have run, so the server check for this person is skipped
            // on later appearings.
            _patientCreds.LatestPatientChecked = _patientCreds.SelectedPersonId;
        }


        /// <summary>
        /// Switches to the home page by running the menu page's HomeCommand. The casts need _shell
        /// to be a ShellMasterDetailContainer whose menu page is bound to a MainMasterPageModel, or
        /// they throw InvalidCastException. CanExecute always returns true.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new Command((async () =>
                {
                    // Shows the busy state while the menu navigates away.
                    Loading = true;
                    ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)
                        ._menuPage.BindingContext).HomeCommand.Execute(null);
                }),
                    () =>
                    {
                        return true;
                    }));
            }
        }

        private ICommand _closeCommand;

         /// <summary>
         /// Items are built first, then compared with the current tiles by group name, title and
         /// icon in both directions. Example: old tiles {A, B} and new {A, C} have the same count,
         /// but C has no match, so the collection is replaced. Commands and colours are not
         /// compared, so an unchanged tile set keeps its old commands unless forceReload is true.
         /// </summary>
         async Task LoadData(bool forceReload = false)
        {
            Loading = true;

            var items = await LoadItems();
            // HomeItems and Loading are bound to the view, so they are changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Loading = false;
                bool changes = false;
                if (HomeItems == null)
                    changes = true;
                else
                {
                    if (items.Count != HomeItems.Count)
                        changes = true;
                    foreach (var item in items)
                    {
                        // Any new tile with no old tile of the same group name, title and icon
                        // counts as a change.
                        if (HomeItems.FirstOrDefault(o => o.Group.Name == item.Group.Name && o.Title == item.Title && o.FAIcon == item.FAIcon) == null)
                            changes = true;
                    }
                    // Runs over a copy of HomeItems, and catches tiles that have disappeared.
                    foreach (var homeItem in HomeItems.ToList())
                    {
                        if (items.FirstOrDefault(o => o.Group.Name == homeItem.Group.Name && o.Title == homeItem.Title && o.FAIcon == homeItem.FAIcon) == null)
                            changes = true;
                    }
                }
                // A new collection replaces the whole list instead of editing it in place. A
                // forced reload also gives tiles fresh commands that capture freshly loaded
                // consultations.
                if (changes || forceReload)
                    HomeItems = new ObservableCollection<HomeItem>(items);
            });
        }

        /// <summary>
        /// Builds the home tiles for the selected person from the lookups InitLoad filled, with the
        /// commands of this class: the person's options, the consultations waiting for review or
        /// still open, the consultation types, and the separate questionnaires with their saved
        /// entries.
        /// </summary>
        private async Task<List<HomeItem>> LoadItems()
        {
            var newItems = new List<HomeItem>();
            // Read once, so every query below uses the same person.
            var selectedPersonId = _patientCreds.SelectedPersonId;

            // Appearing can ask for the tiles before Init's background InitLoad has finished.
            if (SeperateQuestionnaireCategories == null)
                await InitLoad();

            // The profile header follows the current display name each time tiles are built.
            profileGroup.Name = App.PatientDisplayName + " Options";
            // patientIds holds the selected id only when that person is stored locally. When it is
            // empty, no consultation or party-linked answer matches below.
            UserProfiles = await _repo.Database.Table<Patient>().Where(o => o.Id == selectedPersonId).ToListAsync();
            var patientIds = UserProfiles.Select(o => o.Id).ToList();

            newItems.Add(new HomeItem { Title = App.PatientDisplayName + " Details", FAIcon = "\uf4ff", Group = profileGroup, Command = new Command(GoToPatientDetailsScreen) });
            // Ordered by category Sequence, then by the group's own Sequence.
            newItems.AddRange(SeperatePatientCategories.OrderBy(o => o.Sequence).ThenBy(o => o.Grp.Sequence).Select(o => new HomeItem { Title = o.ButtonText, FAIcon = "\uf4ff", Group = profileGroup, Command = new Command(async () => await SelectQuestionnaireCategory(o)) }));
            if (!ProjectSpecificSettings.HideQRCodeSPHomePage)
                newItems.Add(new HomeItem { Title = "QR Code", FAIcon = "\uf029", Group = profileGroup, Command = new Command(ShowScreeningCode) });
            newItems.Add(new HomeItem { Title = "Digital Cabinet", FAIcon = "\uf0c6", Group = profileGroup, Command = new Command(ShowDigitalCabinet) });
            if (!ProjectSpecificSettings.HideHistory)
                newItems.Add(new HomeItem { Title = "Consultation History", FAIcon = "\uf1da", Group = profileGroup, Command = new Command(ShowConsultationHistory) });

            // The person's consultations, and the separate questionnaire entries linked to the
            // person directly or through one of them.
            var patientConsultations = await _repo.Database.GetAllWithChildrenAsync<Consultation>(o => patientIds.Contains(o.PatientId), true);
            // Cast to Guid? so the list can be compared with the nullable ConsultationId of
            // answers.
            var patientConsultationIds = patientConsultations.Select(o => (Guid?)o.Id).ToList();
            var seperateGroupIds = SeperateGroupIds;
            // The group filter runs in the database and the person/consultation filter in memory.
            // The Join drops answers whose group has no category, and yields one pair per matching
            // category.
            var joinedAnswers = (await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.QuestionnaireGroupId != null && seperateGroupIds.Contains(o.QuestionnaireGroupId)).ToListAsync())
                .Where(o => (o.PartyId != null && patientIds.Contains(o.PartyId.Value)) || (o.ConsultationId != null && patientConsultationIds.Contains(o.ConsultationId)))
                .Join(SeperateQuestionnaireCategories, answer => answer.QuestionnaireGroupId, cat => (Guid?)cat.Grp.Id, (answer, cat) => (answer, cat)).ToList();

            // A review form asks for review while it is younger than its group's hour limit and
            // its review question is still unanswered.
            var reviewGroupIds = SpAppReviewGroupIds.Select(o => (Guid?)o).ToList();
            // Review forms are those of the review groups on one of this person's consultations.
            var reviewAnswers = (await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => reviewGroupIds.Contains(o.QuestionnaireGroupId)).ToListAsync()).Where(o => patientConsultationIds.Contains(o.ConsultationId)).ToList();
            var reviewAnswerIds = reviewAnswers.Select(o => o.Id).ToList();
            var reviewItemIds = SpAppReviewItemPropertyItemIds;
            // A review answer counts as answered when any of its typed values is set. For example,
            // a row holding only BitValue false gives "False", which is not null.
            var answeredReviewIds = (await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(o => reviewAnswerIds.Contains(o.QuestionnaireGroupAnswerId) && reviewItemIds.Contains(o.QuestionnaireItemPropertyItemId)).ToListAsync())
                .Where(o => (o.GuidValue?.ToString() ?? o.IntegerValue?.ToString() ?? o.FloatValue?.ToString() ?? o.BitValue?.ToString() ?? o.DateValue?.ToString() ?? o.StringValue) != null)
                .Select(o => o.QuestionnaireGroupAnswerId).ToList();
            // Example: a group with a 48-hour limit keeps an unanswered form stamped 30 hours ago,
            // but drops one stamped 50 hours ago. A group with no hour entry gets 0, so the cutoff
            // is now. Distinct gives one tile per consultation, however many forms it has.
            var reviewConsultationIds = reviewAnswers.Where(o => !answeredReviewIds.Contains(o.Id) && o.Datestamp >= DateTime.Now.AddHours(-(SpAppReviewHoursPerGroup.FirstOrDefault(h => h.Item1 == o.QuestionnaireGroupId)?.Item2 ?? 0)))
                .Select(o => o.ConsultationId).Distinct().ToList();
            // Newest consultation first. A consultation without a type gets the title "Review: ".
            newItems.AddRange(patientConsultations.Where(o => reviewConsultationIds.Contains(o.Id)).OrderByDescending(o => o.Datestamp)
                .Select(o => new HomeItem { Title = "Review: " + o.ConsultationType?.Name, FAIcon = "\uf46c", Group = reviewRequiredGroup, Command = new Command(() => PatientLinkedPageOpenConsultationCommand(o)) }));

            // Open consultations, except those of the separate questionnaires' types, which their
            // own tiles open.
            var seperateConsultationTypeIds = SeperateQuestionnaireCategories.Select(o => o.ConsultationTypeId).Distinct().ToList();
            // Consultations already in the review group are left out, so no consultation gets two
            // tiles.
            newItems.AddRange(patientConsultations.Where(o => ActiveWorkflows.Contains(o.WorkFlowId) && !reviewConsultationIds.Contains(o.Id) && !seperateConsultationTypeIds.Contains(o.ConsultationTypeId)).OrderByDescending(o => o.Datestamp)
                .Select(o => new HomeItem { Title = "Back to: " + o.ConsultationType?.Name, FAIcon = "\uf0f0", Group = activeConsultationsGroup, Command = new Command(() => PatientLinkedPageOpenConsultationCommand(o)) }));

            // Consultation types: screening types in the screening group, labelled types in a
            // group of their own numbered after the fixed groups, the rest under care plans.
            var consultationTypeGroups = new List<HomeItemGroup>();
            // Starts after the fixed groups 0 to 4. Example: labels X, Y, X give X sequence 5 and
            // Y sequence 6, and the second X reuses group 5.
            var groupSequence = 5;
            foreach (var consultationType in ConsultationTypes.Where(o => !seperateConsultationTypeIds.Contains(o.Id)))
            {
                // A type missing from QuestionnaireCategories is not treated as screening.
                var isScreening = QuestionnaireCategories.ContainsKey(consultationType.Id) && QuestionnaireCategories[consultationType.Id];
                // A null here only comes from a label not yet seen, because the screening and care
                // plan groups are never null.
                var group = isScreening ? screeningGroup : string.IsNullOrEmpty(consultationType.GroupLabel) ? consultationsGroup : consultationTypeGroups.FirstOrDefault(g => g.Name == consultationType.GroupLabel);
                if (group == null)
                {
                    group = new HomeItemGroup(groupSequence++, consultationType.GroupLabel);
                    consultationTypeGroups.Add(group);
                }
                // The AccentColor key must exist in the application resources, because the
                // ResourceDictionary indexer throws when it is absent.
                newItems.Add(new HomeItem { Title = consultationType.Name, FAIcon = "\uf055", SecondaryIcon = consultationType.MobileNavIcon, Group = group, BackgroundColor = (Color)Application.Current.Resources["AccentColor"], Command = new Command(() => ConsultationTypeOpenConsultationCommand(consultationType)) });
            }

            // Separate questionnaires: an add tile unless a single-entry one already has its
            // entry, then one tile per saved entry, titled by its identifier where it has one.
            var answeredGroupIds = joinedAnswers.Select(o => o.cat.Grp.Id).ToList();
            // A category whose MobileGroupHeader matches no home group gets a null Group.
            newItems.AddRange(SeperateQuestionnaireCategories.Where(o => !(SingleInstances.Contains(o.Grp.Id) && answeredGroupIds.Contains(o.Grp.Id))).OrderBy(o => o.Sequence).ThenBy(o => o.Grp.Sequence)
                .Select(o => new HomeItem { Title = o.ButtonText, FAIcon = "\uf055", Group = SeperateQuestionnaireCategoriesHomeGroups.FirstOrDefault(g => g.Name == o.MobileGroupHeader), BackgroundColor = (Color)Application.Current.Resources["AccentColor"], Command = new Command(async () => await SelectQuestionnaireCategory(o)) }));

            var lookupGroupsToLoad = LookupGroupsToLoad;
            // The whole lookup table is read and filtered in memory, then keyed by lookup group id
            // for ExtractAnswerValue.
            var lookupValues = (await _repo.Database.Table<QuestionnaireLookupValue>().ToListAsync()).Where(o => lookupGroupsToLoad.Contains(o.QuestionnaireLookupGroupId)).GroupBy(o => o.QuestionnaireLookupGroupId).ToDictionary(o => o.Key, i => i.ToList());
            var answerIds = joinedAnswers.Select(o => o.answer.Id).ToList();
            var identifierPropertyIds = MultiInstanceGroupWithIdentifier.Select(o => o.Id).ToList();
            // The saved values of each group's identifier property, for every entry found above.
            var identifierAnswers = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(o => answerIds.Contains(o.QuestionnaireGroupAnswerId) && identifierPropertyIds.Contains(o.QuestionnaireItemPropertyItemId)).ToListAsync();
            var multiInstanceIdentifiers = new Dictionary<Guid, string>();
            // Entries with no identifier property, no answer for it, or a null extracted value get
            // no dictionary entry, and their tile falls back to the category's ButtonText.
            foreach (var o in joinedAnswers)
            {
                var identifierProperty = MultiInstanceGroupWithIdentifier.FirstOrDefault(i => i.QuestionnaireGroupId == o.answer.QuestionnaireGroupId);
                var identifierAnswer = identifierProperty == null ? null : identifierAnswers.FirstOrDefault(a => a.QuestionnaireGroupAnswerId == o.answer.Id && a.QuestionnaireItemPropertyItemId == identifierProperty.Id);
                var identifier = identifierAnswer == null ? null : ExtractAnswerValue(identifierAnswer, lookupValues, identifierProperty.QuestionnaireLookupGroupId, multiInstanceIdentifiers, o.answer.Id);
                if (identifier != null)
                    multiInstanceIdentifiers[o.answer.Id] = identifier;
            }
            // Ordered by category, then group, then newest entry first.
            newItems.AddRange(joinedAnswers.OrderBy(o => o.cat.Sequence).ThenBy(o => o.cat.Grp.Sequence).ThenByDescending(o => o.answer.Datestamp)
                .Select(o => new HomeItem { Title = multiInstanceIdentifiers.ContainsKey(o.answer.Id) ? multiInstanceIdentifiers[o.answer.Id] : o.cat.ButtonText, FAIcon = "\uf058", Group = SeperateQuestionnaireCategoriesHomeGroups.FirstOrDefault(g => g.Name == o.cat.MobileGroupHeader), Command = new Command(async () => await SelectAnsweredTestResultGroup(o)) }));

            // The test results summary belongs to the one project whose test results form is loaded.
            if (App.SelectedProjectId == new Guid("FF0DA93D-9206-4B43-AC8F-4FCFA24CEC2A") && SeperateQuestionnaireCategories.Any(o => o.Grp.Id == new Guid("606b68ee-f567-4144-b603-fd4d21b6031e")))
                newItems.Add(new HomeItem { Title = "Summary", FAIcon = "\uf0c3", Group = screeningGroup, Command = new Command(ShowTestResults) });

            return newItems;
        }

        /// <summary>
        /// Downloads the selected person and their changed consultations when the server has newer
        /// data, then forces a tile reload. Without internet, or for a person stored locally and
        /// not marked ServerCreated, only the local reload runs.
        /// </summary>
        public async Task IsLatestData()
        {
            // Runs before the empty-id check, so the query is made even when no person is
            // selected.
            var person = await _repo.Database.Table<Patient>().Where(o => o.Id == _patientCreds.SelectedPersonId).FirstOrDefaultAsync();
            // With no person selected it returns without loading, and the current tiles stay as
            // they are.
            if (_patientCreds.SelectedPersonId == Guid.Empty) 
                return;
            if ((person == null || person.ServerCreated) && Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // A person missing from the local database is always downloaded, whatever the
                // server reply.
                bool downloadPatient = person == null;

                List<Guid> consultationsToDownload = new List<Guid>();
                ProgressText = downloadPatient ? "Downloading " + App.PatientDisplayName + "..." : "Checking if you have the latest data for " + App.PatientDisplayName + "...";
                GettingThingsReady = true;
                
                // Returns the person's last change and the id, patient and datestamp of each of
                // their consultations.
                var latestDateModifiedServer = await _webApi.GetAsync<JsonPatientLastModified>($"api/patient/lastModifiedWithConsultations/{_patientCreds.SelectedPersonId}");
                if (latestDateModifiedServer.Success)
                {
                    //Get latest local date for patient
                    List<Tuple<Guid, DateTime, Guid>> consultations = new List<Tuple<Guid, DateTime, Guid>>();
                    // Datestamps of the person and their newest next of kin, address, contact
                    // detail and party answer. Missing rows add null and are skipped below.
                    List<DateTime?> dates = new List<DateTime?>();
                    if (person != null)
                    {
                        dates.Add(person.Datestamp);
                        dates.Add((await _repo.Database.Table<NextOfKin>().Where(o => o.PatientId == person.Id).OrderByDescending(o => o.Datestamp).ToListAsync()).FirstOrDefault()?.Datestamp);
                        dates.Add((await _repo.Database.Table<Address>().Where(o => o.PersonId == person.Id).OrderByDescending(o => o.Datestamp).ToListAsync())
                            .FirstOrDefault()?.Datestamp);
                        dates.Add((await _repo.Database.Table<ContactDetail>().Where(o => o.PersonId == person.Id).OrderByDescending(o => o.Datestamp).ToListAsync())
                            .FirstOrDefault()?.Datestamp);
                        dates.Add((await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.PartyId == person.Id).OrderByDescending(o=>o.Datestamp).ToListAsync())
                        .FirstOrDefault()?.Datestamp);

                        // Null only when none of the collected dates has a value.
                        DateTime? latestDateModifiedLocal = dates.Where(o => o.HasValue).OrderByDescending(o => o).FirstOrDefault();

                        //We only want to compare the date uptp the seconds level
                        DateTime? serverDate = latestDateModifiedServer.Data?.PatientData;
                        if (serverDate != null)
                        {
                            // Example: 10:15:30.750 becomes 10:15:30, so a stamp that differs only
                            // in milliseconds compares equal.
                            serverDate = serverDate.Value.Date
                                .AddHours(serverDate.Value.Hour)
                                .AddMinutes(serverDate.Value.Minute)
                                .AddSeconds(serverDate.Value.Second);
                        }
                        if (latestDateModifiedLocal != null)
                        {
                            latestDateModifiedLocal = latestDateModifiedLocal.Value.Date
                                .AddHours(latestDateModifiedLocal.Value.Hour)
                                .AddMinutes(latestDateModifiedLocal.Value.Minute)
                                .AddSeconds(latestDateModifiedLocal.Value.Second);
                        }

                        // If serverDate is null, the lifted > returns false, so only a missing
                        // local date triggers the download here.
                        if (latestDateModifiedLocal == null || serverDate > latestDateModifiedLocal)
                        {
                            downloadPatient = true;

                        }

                        // Kept as (Id, Datestamp, PatientId) for the comparison with the server's
                        // consultations.
                        consultations = (await _repo.Database.Table<Consultation>().Where(o => o.PatientId == person.Id).ToListAsync())
                            .Select(o => new Tuple<Guid, DateTime, Guid>(o.Id, o.Datestamp, o.PatientId)).ToList();

                    }
                    //Get latest local consultation dates
                    if (latestDateModifiedServer.Data?.Consultations != null)
                    {
                        foreach (var onlineCons in latestDateModifiedServer.Data.Consultations)
                        {
                            // A consultation is fetched when it is missing locally, linked to
                            // another patient, or its stamp differs to the second in either
                            // direction. Example: local 09:00:05 against server 09:00:04 still
                            // downloads.
                            var offlineCons = consultations.FirstOrDefault(o => o.Item1 == onlineCons.Id);
                            if (offlineCons == null || offlineCons.Item3 != onlineCons.PatientId 
                                || offlineCons.Item2.Date.AddHours(offlineCons.Item2.Hour).AddMinutes(offlineCons.Item2.Minute).AddSeconds(offlineCons.Item2.Second) != onlineCons.Datestamp.Date.AddHours(onlineCons.Datestamp.Hour).AddMinutes(onlineCons.Datestamp.Minute).AddSeconds(onlineCons.Datestamp.Second))
                                consultationsToDownload.Add(onlineCons.Id);
                        }
                    }


                }
                else
                {
                    // After a failed check, only a person missing locally is downloaded, because
                    // consultationsToDownload stays empty.
                    UserDialogs.Instance.Toast("Could not verify if you have the latest data");
                }
                if (downloadPatient || consultationsToDownload.Count > 0)
                {

                    ProgressText = "Downloading " + App.PatientDisplayName + "...";
                    // Not awaited: after three seconds the task sets UploadDelayComplete while the
                    // sync below carries on.
                    await Task.Factory.StartNew(async () =>
                     {
                         await Task.Delay(3000);
                         UploadDelayComplete = true;
                     });
                    GettingThingsReady = true;
                    // Progress is cleared before new actions are queued, so earlier counts do not
                    // mix in.
                    _sync.ClearProgress();
                    // Each action is stored through the repository and also passed to SyncData.
                    // The order is patient, consultations, then banner.
                    List<SyncAction> syncActions = new List<SyncAction>();
                    if (downloadPatient)
                    {
                        var patientSync = new SyncAction
                        {
                            FromBroker = true,
                            CustomSyncType = ConstantsMobile.CustomSyncActions.Patient,
                            AffectedId = _patientCreds.SelectedPersonId
                        };
                        await _repo.Insert(patientSync);
                        syncActions.Add(patientSync);

                    }
                    foreach (var consToDown in consultationsToDownload)
                    {
                        var consSync = new SyncAction
                        {
                            FromBroker = true,
                            CustomSyncType = ConstantsMobile.CustomSyncActions.FullConsultation,
                            AffectedId = consToDown
                        };
                        await _repo.Insert(consSync);
                        syncActions.Add(consSync);
                    }

                    // Banner data is fetched on every download, whether or not the patient itself
                    // changed.
                    var patientBannerSyncAction = new SyncAction
                    {
                        FromBroker = true,
                        CustomSyncType = ConstantsMobile.CustomSyncActions.PatientBanner,
                        AffectedId = _patientCreds.SelectedPersonId
                    };
                    await _repo.Insert(patientBannerSyncAction);
                    syncActions.Add(patientBannerSyncAction);


                    // Awaited, so the progress overlay stays up until every queued action has been
                    // handled.
                    await _sync.SyncData(syncActions);

                    GettingThingsReady = false;

                    // Sends "RefreshPatient" with the person id so subscribers can reload the
                    // person after the download.
                    MessagingCenter.Instance.Send("PatientSelectedMessage", "RefreshPatient", _patientCreds.SelectedPersonId);

                    await LoadData(true);
                }
                else
                {
                    // Nothing is newer on the server, so the progress overlay is hidden and local
                    // data is shown.
                    GettingThingsReady = false;
                    await LoadData(true);
                }
            }

            else
            {
                await LoadData(true);
            }

        }
       
        /// <summary>
        /// Falls back to "Patient Home" when reading App.PatientDisplayName throws.
        /// </summary>
        public string Title
        {
            get
            {
                try
                {
                    return App.PatientDisplayName + " Home";
                }
                catch
                {
                    return "Patient Home";
                }
            }
        }
        /// <summary>
        /// True while the server check or download runs, and the view shows ProgressText with it.
        /// </summary>
        public bool GettingThingsReady
        {
            get { return _gettingThingsReady; }
            set
            {
                if (_gettingThingsReady == value)
                    return;
                _gettingThingsReady = value;
                RaisePropertyChanged();
            }
        }
        bool _gettingThingsReady;

        public bool MasterLoading
        {
            get { return _masterLoading; }
            set
            {
                if (_masterLoading == value)
                    return;
                _masterLoading = value;
                RaisePropertyChanged();
            }
        }
        bool _masterLoading;

		/// <summary>
		/// Compared ordinally, so a change in letter case still raises a change.
		/// </summary>
		public string ProgressText
		{
			get { return _progressText; }
			set
			{
				if (string.Equals(_progressText, value, StringComparison.Ordinal))
					return;
				_progressText = value;
				RaisePropertyChanged();
			}
		}
		string _progressText;

		public bool Loading
		{
			get { return _loading; }
			set
			{
				if (_loading == value)
					return;
				_loading = value;
				RaisePropertyChanged();
			}
		}
		bool _loading;

		/// <summary>
		/// Reset to 0 each time the page appears.
		/// </summary>
		public int UploadPerc
		{
			get { return _uploadPerc; }
			set
			{
				if (_uploadPerc == value)
					return;
				_uploadPerc = value;
				RaisePropertyChanged();
			}
		}
		int _uploadPerc;

		/// <summary>
		/// Set by the three-second task that IsLatestData starts before a download.
		/// </summary>
		public bool UploadDelayComplete
		{
			get { return _delayUploadComplete; }
			set
			{
				if (_delayUploadComplete == value)
					return;
				_delayUploadComplete = value;
				RaisePropertyChanged();
			}
		}
		bool _delayUploadComplete;


		/// <summary>
		/// Set to null each time the page appears.
		/// </summary>
		public string UploadProgress
		{
			get { return _uploadProgress; }
			set
			{
				if (string.Equals(_uploadProgress, value, StringComparison.Ordinal))
					return;
				_uploadProgress = value;
				RaisePropertyChanged();
			}
		}
        string _uploadProgress;

        List<Patient> _userProfiles = new List<Patient>();
        /// <summary>
        /// List&lt;T&gt; compares by reference, so any newly assigned list counts as a change.
        /// UserProfileOptions is raised too, so bindings to it read the new profiles.
        /// </summary>
        public List<Patient> UserProfiles
        {
            get { return _userProfiles; }
            set
            {
                if (Equals(_userProfiles, value))
                    return;

                _userProfiles = value;
                RaisePropertyChanged(nameof(UserProfileOptions));
                RaisePropertyChanged();
            }
        }
    }
}
