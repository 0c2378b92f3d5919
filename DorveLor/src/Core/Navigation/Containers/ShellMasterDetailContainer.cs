/*
 * Builds and runs the app's master-detail shell: a side menu of navigation items and a detail area
 * showing the page of the selected item. RefreshPages reads the signed-in user, project and
 * organisations from the local SQLite store and sets app-wide context. It then either builds the
 * full menu (PatientMenu adds the patient, consultation and questionnaire items) or adds a single
 * blocking page. Each AddPageWithMetaData* call appends a CustomNavigationItemModel to
 * PageMetaData and, when no navigation command is given, registers a page in Pages under the same
 * identifier, so identifiers link the two. SetListSource filters PageMetaData by CurrentNavigation
 * into the menu's Items. Menu taps, SetSelectedNavItem and the back-button logic swap Detail on
 * the main thread, and all of them assume _menuPage was set by CreateMenuPage first.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using DorveLor.Core.Navigation.CustomPages;
using System.Collections.ObjectModel;
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Repository;
using Torretec.Interfaces;
using DorveLor.Core.PageModels;
using System.IO;
using Torretec.Common.Sync;
using DorveLor.Bootstrap;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using Torretec.Common;
using Torretec.Common.Models;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Windows.Input;
using Torretec.Common.FormBuilder.Models;
using SQLite;
using System.Diagnostics;
using DorveLor.Core.Pages;
using Acr.UserDialogs;
using Repository.Models;
using Repository.Models.ViewModels;
using DorveLor.Providers.Interfaces;
using Plugin.LocalNotifications;
using Q = Repository.QuestionnaireCategoryType;
using AppModel = CYVOVAN.Core.Models.Mobile.App;

namespace DorveLor.Core.Navigation.Containers
{
	public class ShellMasterDetailContainer : FreshMasterDetailNavigationContainer, IShellMasterDetailContainer
    {
		/// <summary>
		/// Set by CreateMenuPage to the resolved MainMasterPage; most members cast it and its
		/// BindingContext to MainMasterPage and MainMasterPageModel, so they require CreateMenuPage
		/// to have run first.
		/// </summary>
		public Page _menuPage;
		/// <summary>
		/// Receives the current Detail just before a swap made by the menu tap handler,
		/// ExternalNavigateTo or SetDetailPageExternally.
		/// </summary>
		Page _previousPage;
        ListView _listView;
        /// <summary>
        /// Drives the press-back-twice-to-exit check in CloseAppTimerCheck; stays null until the
        /// first back press on one of its root list pages.
        /// </summary>
        Stopwatch timer;

        bool _consultationNavigationActive;
        /// <summary>
        /// The setter raises PropertyChanged only when the value really changes; the constructor
        /// sets it to true.
        /// </summary>
        public bool ConsultationNavigationActive
        {
            get => _consultationNavigationActive;
            set
            {
                if (_consultationNavigationActive == value) return;
                _consultationNavigationActive = value;
                OnPropertyChanged();
            }
        }

        bool _shellInit;
        /// <summary>
        /// Set to true only after RefreshPages builds the full menu. Because the setter ignores an
        /// unchanged value, a second refresh raises no PropertyChanged, while OnShellInit still
        /// fires each time.
        /// </summary>
        public bool ShellInit { get => _shellInit;
            set
            {
                if (_shellInit == value) return;
                _shellInit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised with null event args right after ShellInit is set; it is not raised when
        /// RefreshPages shows a blocking page instead of the full menu.
        /// </summary>
        public event EventHandler OnShellInit;

        /// <summary>
        /// The context SetListSource filters menu items by: an item is shown when its NavTypes
        /// contains this value. It changes only when SetListSource receives a non-null nav.
        /// </summary>
        public NavigationItemTypes CurrentNavigation = NavigationItemTypes.Home;
        /// <summary>
        /// Pages key of the page last put in Detail by a menu tap or by SetSelectedNavItem; null
        /// until the first such swap.
        /// </summary>
        public string CurrentPageIdentifier = null;

        readonly IRepoService<SQLiteAsyncConnection> _repo;
        readonly ISyncDataProvider<SyncAction> _sync;
        readonly ICredentialService _cred;
	    readonly ISelectedUser _selectedUser;
        readonly IWebApiComms _comms;

        /// <summary>
        /// Every menu entry in insertion order. The order of the Add calls is the menu order, and
        /// NavigateNextItem walks it. For entries added without a navigation command, Identifier is
        /// also the key of their page in Pages.
        /// </summary>
        public ObservableCollection<CustomNavigationItemModel> PageMetaData = new ObservableCollection<CustomNavigationItemModel>();	

		/// <summary>
		/// Services come from FreshIOC rather than from constructor parameters, so they must be
		/// registered in the container before this shell is created.
		/// </summary>
		public ShellMasterDetailContainer() : base("DefaultNavigationService")
		{
            _listView = new ListView();
            _repo = FreshMvvm.FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();
            _sync = FreshMvvm.FreshIOC.Container.Resolve<ISyncDataProvider<SyncAction>>();
            _cred = FreshMvvm.FreshIOC.Container.Resolve<ICredentialService>();
            _selectedUser = FreshMvvm.FreshIOC.Container.Resolve<ISelectedUser>();
            _comms = FreshMvvm.FreshIOC.Container.Resolve<IWebApiComms>();

			ConsultationNavigationActive = true;

			// Any sender of type string that posts "OpenExisting" with a Guid opens a
			// ConsultationStatusPageModel initialised with that Guid. The page is placed as Detail
			// outside the menu items, so no menu entry becomes selected.
			MessagingCenter.Subscribe<string, Guid>("Consultation", "OpenExisting", (sender, o) =>
			{
				var addConsultationPage = FreshPageModelResolver.ResolvePageModel<ConsultationStatusPageModel>(o);
				addConsultationPage.Title = "Existing Consultation";
				var navPage = new NavigationPage(addConsultationPage);
				// The cast requires the application resources to define "PrimaryColor" as a Color;
				// the same lookup appears wherever a bar colour is set in this class.
				navPage.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
				SetDetailPageExternally(navPage);
			});
		}

		/// <summary>
		/// Resets the shell to a known state and rebuilds it: menu marked as root, a placeholder
		/// Detail, IsPatientApp cleared, Pages emptied, then RefreshPages.
		/// </summary>
		public void InitShell(string menuTitle, string menuIcon = null)
		{
			// Android gets no menu icon and iOS gets an image icon. On any other platform Init is
			// not called here, so _menuPage must already exist before the cast below.
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					Init(null);
					break;
				case Device.iOS:
					Init(null, "hamburger_menu.png");
					break;
			}

			var menu = (MainMasterPageModel)((MainMasterPage)_menuPage).BindingContext;
			menu.IsOnRootPage = true;

			CustomWrappingPage wrappingPage = new CustomWrappingPage();

			Detail = wrappingPage;
			
			// Cleared before RefreshPages, which sets it back to true when the user lacks the
			// project maintenance permission.
			_selectedUser.IsPatientApp = false;

			// Emptying Pages drops the previous pages so the rebuilt identifiers start from an
			// empty dictionary.
			if (Pages != null && Pages.Count > 0)
			{
				Pages.Clear();
			}

			// An exception from the rebuild stops here, and the placeholder wrapping page stays as
			// Detail.
			try
			{
				RefreshPages();
			}
			catch (Exception e)
			{
				
			}
			
			
		}

		/// <summary>
		/// Loads context from the database, decides the AppBlockType, then fills PageMetaData with
		/// either the full menu or one blocking page, selects the first entry and refreshes the
		/// menu list.
		/// </summary>
		public void RefreshPages()
		{
            // Only the metadata is cleared here; a page left in Pages under the same name is
            // replaced when AddPageWithMetaDataWithHeader registers it again.
            PageMetaData.Clear();
            var userApps = new List<AppModel>();
            DBUser user = null;
            // StartNew with an async lambda yields a Task<Task<AppBlockType>>. The double .Result
            // further down waits on both layers, so RefreshPages returns only after all of this
            // database work has finished, on a pool thread.
            var blockApp = Task.Factory.StartNew(async () =>
            {
                userApps = await _repo.Database.Table<AppModel>().ToListAsync();
                // FirstOrDefaultAsync yields null when no row matches the credential user id. A
                // missing row returns None before the dereferences that follow.
                user = await _repo.Database.Table<DBUser>().FirstOrDefaultAsync(z => z.Id == _cred.UserId);
                if (user == null)
                {
                    return AppBlockType.None;
                }
                var org = await _repo.Database.Table<Organisation>().ToListAsync();
                var orgs =org;
                
                

                // A user without a project gets the first stored app's Id, or Guid.Empty when no
                // apps exist, and the row is saved. Example: apps [A, B] with ProjectId empty
                // gives ProjectId = A.Id.
                if (user.ProjectId == Guid.Empty)
                {
                    user.ProjectId = userApps.FirstOrDefault()?.Id ?? Guid.Empty;
                    await _repo.InsertOrUpdate(user);
                }

                // These static App values are read later: PatientMenu filters its tables by
                // App.SelectedProjectId, and the request headers below use both Ids.
                App.AppId = user.AppId;
	            App.SelectedOrganisationId = user.OrganisationId;
	            App.SelectedProjectId = user.ProjectId;

	            // Requests through _comms carry the project and organisation Ids as Guid strings
	            // in these two headers.
	            _comms.CustomHeaders = new Dictionary<string, string> {{"project", $"{App.SelectedProjectId}"}, {"organisation-context", $"{App.SelectedOrganisationId}"}};

	            await new SetupIdentityConfiguration().Run(false);

                // Project settings must load before the ProjectSpecificSettings flags read below
                // (medicine download, payment, tutorial, terms URL) are checked.
                await ProjectSpecificSettings.LoadSettings(_repo, App.SelectedProjectId);

                // Both display-name forms are fetched now because the menu labels built after this
                // task read them.
                App.PatientDisplayName = await _selectedUser.GetPatientDisplayName();
                App.PatientDisplayNameMultiple = await _selectedUser.GetPatientDisplayName(true);

                // This lambda runs off the UI thread, so theme colours are applied through the
                // main thread.
                Device.BeginInvokeOnMainThread(() => App.SetThemeColors());

	            _selectedUser.ProjectId = user.ProjectId;

                // Projects are listed by name, each carrying its organisation Id in
                // ValueForVisible. Organisations are kept only if at least one app belongs to
                // them. Example: apps in org X only, orgs X and Y gives the organisation list [X].
                var orgIdsThatHasProjects = userApps.Select(o => o.OrganisationId).Distinct().ToList();
                (_menuPage.BindingContext as MainMasterPageModel).SetProjects(userApps.OrderBy(o => o.Name).Select(o => new ControlLookup(o.Id.ToString(), o.Name, false)
                {
                    ValueForVisible = o.OrganisationId.ToString()
                }).ToList(), user.ProjectId, orgs.Where(o => orgIdsThatHasProjects.Contains(o.Id)).OrderBy(o => o.Name).Select(o => new ControlLookup(o.Id.ToString(), o.Name, false)).ToList());
                // Fills App.UserPermissionWithRights, which every permission check after this task
                // reads.
                await App.LoadOrgPermissions(_cred.UserId, _repo, false);

                
                // Medicine data is queued once per user: two sync actions, each with its own new
                // GroupingId, and then the MedicineDownloadAdded flag is saved so later refreshes
                // skip this block.
                if (user != null && ProjectSpecificSettings.DownloadNappiCodes && user.MedicineDownloadAdded != true)
	            {
                    CrossLocalNotifications.Current.Show("Background sync", "NAPPI codes will downloaded in the background");
                    await _repo.Insert(new SyncAction(typeof(MedicineCategory), Constants.CustomSyncActions.MedicineCategoryBatchingCount) {GroupingId = Guid.NewGuid(), AdditionalData = new Dictionary<string, object> {{"What", nameof(MedicineCategory)}}});
                    await _repo.Insert(new SyncAction(typeof(Medicine), Constants.CustomSyncActions.MedicineBatchingCount) {GroupingId = Guid.NewGuid()});
                    user.MedicineDownloadAdded = true;
                    await _repo.InsertOrUpdate(user);
	                _repo.TriggerBackgroundSync();
	            }

	            // Outside the service-provider configuration the user is their own patient. A user
	            // whose Person row has a non-empty PractitionerId gets a block: NewlyRegistered if
	            // their user row flags a new device registration, otherwise ServiceProvider.
	            if (!Constants.CurrentAppConfigEnvironment.IsServiceProvider)
	            {
	                _selectedUser.SelectedPatientId = _cred.UserId;

                    var practitioner = await _repo.Database.Table<Person>().Where(o => o.Id == _cred.UserId)
	                    .FirstOrDefaultAsync();

	                if (practitioner?.PractitionerId != null &&
	                    practitioner?.PractitionerId != Guid.Empty)
	                {
                        var user2 = await _repo.Database.Table<DBUser>().Where(o => o.Id == _cred.UserId)
                            .FirstOrDefaultAsync();
                        if (user2 == null)
                        {
	                        return AppBlockType.None;
                        }

                        if (user2.NewMobileDeviceRegistration.GetValueOrDefault())
	                    {
	                        return AppBlockType.NewlyRegistered;
	                    }
	                    else
	                    {
	                        return AppBlockType.ServiceProvider;
	                    }
	                }
	            }

                // Unprocessed actions in the initial-sync group block the app with SyncActivity;
                // with none left, and no earlier return, the result is None.
                var outstandingSyncs = await _repo.Database.Table<SyncAction>().Where(o => o.GroupingId == Constants.CustomSyncActions.InitialSync && !o.Processed).CountAsync();
                if (outstandingSyncs > 0)
                {
                    return AppBlockType.SyncActivity;
                }
                return AppBlockType.None;
            });

	        // Blocks this thread until both the outer and the inner task complete.
	        var blockType = blockApp.Result.Result;
            
            // Without the project maintenance permission the shell runs as the patient app, which
            // changes later menu branches and the tutorial URL.
            if (!App.UserPermissionWithRights.Any(o => o.Permission == PermissionList.ConsultationQuestionnaireProjectMaintenance)) _selectedUser.IsPatientApp = true;

            // None builds the full menu; any other block type adds just one page for that block
            // type.
            if (blockType == AppBlockType.None)
            {
	            // Home is added first, so in the full menu it is the entry that
	            // PageMetaData.First() selects at the end of this method.
	            this.AddPageWithMetaDataWithHeader<HomePageModel>("Home", "Home Page", "\uF015", "add_white_solid.png", navType: NavigationItemTypes.Home);

                switch (Constants.CurrentAppConfigEnvironment.IsServiceProvider)
                {
	                case true:
	                {
						// Items tagged with both Home and Main show in the home menu and are also
						// returned by GetPageMetaData.
						if (App.UserPermissionWithRights.Any(o=> o.Permission == PermissionList.CurrentConsultations))
	                    this.AddPageWithMetaDataWithHeader<ScheduledConsultationsListPageModel>("Scheduled Consultations", "View all scheduled consultations", "\uF133", "add_white_solid.png", null, null, null, NavigationItemTypes.Home, NavigationItemTypes.Main);

                        if (App.UserPermissionWithRights.Any(o=> o.Permission == PermissionList.CurrentBookings))
                        this.AddPageWithMetaDataWithHeader<ScheduledBookingsListPageModel>("Scheduled Bookings", "View all scheduled bookings", "\uF133", "add_white_solid.png", null, null, null, NavigationItemTypes.Home, NavigationItemTypes.Main);

	                    // The "Search|" prefix keeps the identifier distinct, while the shown
	                    // header is the text after the '|'.
	                    if (!_selectedUser.IsPatientApp)
	                        this.AddPageWithMetaDataWithHeader<PatientListPageModel>($"Search|{App.PatientDisplayNameMultiple}", $"View list of {App.PatientDisplayNameMultiple}", "\uF0C0", "people_blue.png", navType: NavigationItemTypes.Home);

                        // PatientMenu runs on a pool thread. .Result yields its inner task and
                        // Wait blocks until that task ends, so its items come before Digital
                        // Cabinet in PageMetaData. Its exceptions are discarded so the build can
                        // go on.
                        Task.Factory.StartNew(async () =>
	                    {
	                        try
	                        {
	                            await PatientMenu(_selectedUser.SelectedPatientId);
	                        }
	                        catch (Exception)
	                        {
	                            // ignored
	                        }

	                        return true;
	                    }).Result.Wait();
                        
	                    // These two items are tagged PatientSelected and grouped under "1.
	                    // Profile"; they appear only after SetListSource switches to the patient
	                    // context.
	                    this.AddPageWithMetaDataWithHeader<DigitalCabinetPageModel>("Digital Cabinet", $"View {App.PatientDisplayName} documents",
	                        "\uF478", "photos_round_blue.png", "1. Profile", null, null, NavigationItemTypes.PatientSelected, NavigationItemTypes.Main);
	                    this.AddPageWithMetaDataWithHeader<ProfileConsultationsPageModel>("Consultation History", "View Consultation History", "\uF1DA",
	                        "people_blue.png", "1. Profile", null, null, NavigationItemTypes.PatientSelected);

	                    if (!ProjectSpecificSettings.HidePaymentOptionsMainMenu)
	                        this.AddPageWithMetaDataWithHeader<ProfilePaymentMethodsPageModel>("Payment Methods", "View list of payment methods",
	                            "\uF09D", "people_blue.png", navType: NavigationItemTypes.Home);

                        break;
	                }
	                case false:
	                {
	                    // Items for the configuration that is not a service provider. The
	                    // consultation item is added only when IsFendabex is set.
	                    this.AddPageWithMetaDataWithHeader<OverallHealthAssessmentPageModel>("Overall Health", "My medical stats at a glance", "chart_white.png", "chart_blue.png", null, null, null, NavigationItemTypes.Home, NavigationItemTypes.Main);
	                    if (Constants.CurrentAppConfigEnvironment.IsFendabex) this.AddPageWithMetaDataWithHeader<NewConsultationPageModel>("Virtual consultation", "Virtual text / video consultation", "add_white.png", "add_white_solid.png", null, null, null, NavigationItemTypes.Home, NavigationItemTypes.Main);
	                    this.AddPageWithMetaDataWithHeader<DigitalCabinetPageModel>("Digital cabinet", "My photos, videos, voice notes and files",
	                        "photos_round_white.png", "photos_round_blue.png", null, null, null, NavigationItemTypes.Home, NavigationItemTypes.Main);
                        this.AddPageWithMetaDataWithHeader<AboutPageModel>("About", "About Fendabex", "about.png", null, null, null, null, NavigationItemTypes.Home);
                        break;
	                }
	            }
                
	             this.AddPageWithMetaDataWithHeader<SettingsPageModel>("Settings", "App settings", "\uF013", null, navType: NavigationItemTypes.Home);
                
                
                // The web view gets a tuple of a URL, two strings and a command. The URL combines
                // the services API base with the project Id and the patient-app flag. Its command
                // selects the first entry whose identifier ends with "Home" in the patient app, or
                // the first entry otherwise, and shows that entry's page.
                if (!ProjectSpecificSettings.HideTutorial) this.AddPageWithMetaDataWithHeader<WebViewPageModel>("Tutorial", "How the app works", "\uF059", null, null, null, new Tuple<string, string, string, Command>($"{Path.Combine(TokenClientService.Configuration.ServicesApi, $"Tutorial.html?projectId={_selectedUser?.ProjectId}&patientApp={_selectedUser.IsPatientApp}")}", "Tutorial", "Get Started", new Command(() =>
				{
					if (_selectedUser.IsPatientApp)
					{
						var pageNavModel = PageMetaData.ToList().FirstOrDefault(o=> o.Identifier.EndsWith("Home"));
						SetSelectedNavItem(pageNavModel, true);
					}
					else
					{
						var pageNavModel = PageMetaData.First();
						SetSelectedNavItem(pageNavModel, true);
					}
				})), navType: NavigationItemTypes.Home);

                // Tutorial, Privacy Policy and Terms of Use share WebViewPageModel but have
                // distinct identifiers, so each gets its own entry in Pages.
                this.AddPageWithMetaDataWithHeader<WebViewPageModel>("Privacy Policy", "View Privacy Policy", "\uF21B", null, null, null,
                    new Tuple<string, string, string, Command>(ProjectSpecificSettings.PrivacyPolicyUrl, "Privacy Policy", null, null), navType: NavigationItemTypes.Home);

                // The Terms of Use item exists only when the project supplies a URL for it.
                if (!string.IsNullOrEmpty(ProjectSpecificSettings.TermsOfUseUrl))
                {
                    this.AddPageWithMetaDataWithHeader<WebViewPageModel>("Terms of Use", "View Terms of Use",
                        "\uF15C", null, null, null,
                        new Tuple<string, string, string, Command>(ProjectSpecificSettings.TermsOfUseUrl, "Terms of Use",
                            null, null), navType: NavigationItemTypes.Home);
                }
                
                ShellInit = true;
                OnShellInit?.Invoke(this, null);
            }
            else
            {
                // Both block pages receive blockType as init data and are tagged Home only;
                // SyncActivity gets the outstanding-downloads page and every other block type gets
                // the info page.
                if (blockType == AppBlockType.SyncActivity) this.AddPageWithMetaDataWithHeader<OutstandingSyncPageModel>("Outstanding downloads", "Outstanding downloads",
                    "doctor_blue.png", "doctor_blue.png", initData: blockType, navType: NavigationItemTypes.Home);
                else
                    this.AddPageWithMetaDataWithHeader<BlockAppPageModel>("Info", "Limited functionality",
                        "doctor_blue.png", "doctor_blue.png", initData: blockType, navType: NavigationItemTypes.Home);
            }
            
            // Queued after the main-thread AddPage calls posted by the Add methods above, so the
            // page for the first entry is registered by the time this runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Detail != Pages[PageMetaData.First().Identifier]) Detail = Pages[PageMetaData.First().Identifier];
                SetSelectedNavItem(PageMetaData.First());
            });

            // Default arguments keep CurrentNavigation, so the menu shows the items of whatever
            // context was active.
            SetListSource();
        }

        /// <summary>
        /// Adds the patient, consultation and questionnaire items. It links the selected project's
        /// consultation types and batch types to questionnaire categories and groups, then adds one
        /// item per qualifying questionnaire group, with a header item for each category that has
        /// several groups.
        /// </summary>
        async Task PatientMenu(Guid? selectedPatientId)
        {
	        // The patient home item is added only when the shell is not running as the patient
	        // app.
	        if (!_selectedUser.IsPatientApp)
	            this.AddPageWithMetaDataWithHeader<SpPatientHomePageModel>($"{App.PatientDisplayName} Home", $"{App.PatientDisplayName} Home Page", "\uF015",
	                "add_white_solid.png", navType: NavigationItemTypes.PatientSelected);
	        this.AddPageWithMetaDataWithHeader<ProfileBuilderPageModel>($"{App.PatientDisplayName} Details", $"View {App.PatientDisplayName} Info", "\uF2C2",
	            "person_blue.png", "1. Profile", null, new Tuple<ProfileBuilderSetup, Guid?>(new ProfileBuilderSetup()
	            {PageTitle = "Personal Details", Type = typeof(Patient)}, null),
	            new[] {NavigationItemTypes.PatientDetailsSelected, NavigationItemTypes.PatientSelected});

	        // Batch-type links for the project give two sets: the categories and the individual
	        // groups reached through batches. The group set is used later to choose the
	        // participants context.
	        var appConsultationBatchTypeIdsForProject =
	            (await _repo.Database.Table<AppConsultationBatchType>().Where(o => o.AppId == App.SelectedProjectId)
	                .ToListAsync()).Select(o => o.ConsultationBatchTypeId).ToList();

	        var questionnaireBatchCategoryIds = (await _repo.Database
	            .Table<ConsultationBatchTypeQuestionnaireCategory>()
	            .Where(o => appConsultationBatchTypeIdsForProject.Contains(o.ConsultationBatchTypeId)).ToListAsync())
	            .Select(o => o.QuestionnaireCategoryId).ToList();

	        var questionnaireBatchGroupIds = (await _repo.Database
	            .Table<ConsultationBatchTypeQuestionnaireGroup>()
	            .Where(o => appConsultationBatchTypeIdsForProject.Contains(o.ConsultationBatchTypeId)).ToListAsync())
	            .Select(o => o.QuestionnaireGroupId).ToList();

	        // Consultation-type links for the project give a second set of category Ids; a
	        // category qualifies through either set.
	        var appConsultationTypeIdsForProject =
	            (await _repo.Database.Table<AppConsultationType>().Where(o => o.AppId == App.SelectedProjectId)
	                .ToListAsync()).Select(o => o.ConsultationTypeId).ToList();
	        var questionnaireCategoryIds = (await _repo.Database
	            .Table<ConsultationTypeQuestionnaireCategory>()
	            .Where(o => appConsultationTypeIdsForProject.Contains(o.ConsultationTypeId)).ToListAsync())
	            .Select(o => o.QuestionnaireCategoryId).ToList();

	        // Keyed by category Id, each value is (TypeId, Name, Sequence): Item1 is tested
	        // against Outcome, Item2 names headers and groups, and Item3 orders the menu.
	        // Profile-type categories are left out.
	        var questionnaireCategories = (await _repo.Database.Table<QuestionnaireCategory>().ToListAsync())
	            .Where(o => o.TypeId != (int) Q.Profile &&
	                        (questionnaireCategoryIds.Contains(o.Id) || questionnaireBatchCategoryIds.Contains(o.Id)))
	            .Select(o => new {o.Id, o.TypeId, o.Name, o.Sequence}).ToDictionary(o => o.Id,
	                i => new Tuple<int, string, double>((int) i.TypeId, i.Name, i.Sequence));

	        var questionnaires = await _repo.Database.Table<QuestionnaireGroup>().ToListAsync();

	        // Maps each qualifying category to whether it has more than one group. Example: three
	        // groups gives true and one group gives false. Every category in the loop below
	        // appears here, so the lookup there cannot miss.
	        var questionnaireGroupCounts = questionnaires
	            .Where(o => questionnaireCategories.ContainsKey(o.QuestionnaireCategoryId))
	            .OrderBy(o => questionnaireCategories[o.QuestionnaireCategoryId].Item3)
	            .GroupBy(o => o.QuestionnaireCategoryId)
	            .ToDictionary(o => o.Key, i => i.Count() > 1);

	        this.AddPageWithMetaDataWithHeader<AddConsultationPageModel>("Details", "Consultation Details",
	            "\uF46D", "add_white_solid.png", "1. Details", navType: NavigationItemTypes.DetailsSelected);
	        this.AddPageWithMetaDataWithHeader<ConsultationStatusPageModel>("Status",
	            "Consultation Status", "\uF46D",
	            "add_white_solid.png", "1. Details", navType: NavigationItemTypes.StatusSelected);

	        // Items are added in category Sequence order, then group Sequence order, and that
	        // becomes their order in the menu.
	        foreach (var questionnaire in questionnaires.Where(o =>
	                questionnaireCategories.ContainsKey(o.QuestionnaireCategoryId)).OrderBy(o => questionnaireCategories[o.QuestionnaireCategoryId].Item3)
	            .ThenBy(o => o.Sequence))
	        {
	            if (!questionnaireCategories.ContainsKey(questionnaire.QuestionnaireCategoryId)) continue;

	            // Groups whose category is of Outcome type add no menu item.
	            var isOutcome = questionnaireCategories[questionnaire.QuestionnaireCategoryId].Item1 == (int) Q.Outcome;
	            if (isOutcome)
	            {
	                continue;
	            }

                // For a category with several groups, a single header item is created when its
                // first group is reached, found again later by category name plus IsGroupHeader;
                // later groups of that category reuse it.
                var hasMore = questionnaireGroupCounts[questionnaire.QuestionnaireCategoryId];
	            if (hasMore)
	            {
                    var header = PageMetaData.FirstOrDefault(o =>
	                    o.Identifier == questionnaireCategories[questionnaire.QuestionnaireCategoryId].Item2 &&
	                    o.IsGroupHeader);
	                if (header == null)
	                {
	                    // Because a command is passed, no page is registered for the header;
	                    // tapping it runs the command instead of swapping Detail.
	                    var addConsultationPageMetadata = AddPageWithMetaDataWithHeader<ProfileBuilderPageModel>(
	                        questionnaireCategories[questionnaire.QuestionnaireCategoryId].Item2, null, "\uF0E7",
	                        "medication_blue.png", "", new Command(async () =>
	                        {
	                            // On the main thread the header's Collapsed flag is flipped. Every
	                            // item whose GroupHeader equals the category name takes the
	                            // opposite visibility, and the menu list is rebuilt from visible,
	                            // non-hidden items. Example: expanded "Vitals" becomes collapsed
	                            // and hides its children.
	                            Device.BeginInvokeOnMainThread(() =>
	                            {
	                                var items = this.PageMetaData.FirstOrDefault(o =>
	                                    o.Identifier == questionnaireCategories[questionnaire.QuestionnaireCategoryId]
	                                        .Item2 && o.IsGroupHeader);
	                                items.Collapsed = !items.Collapsed;
	                                foreach (var metaData in this.PageMetaData.Where(o =>
	                                    o.GroupHeader == questionnaireCategories[questionnaire.QuestionnaireCategoryId]
	                                        .Item2)) metaData.IsVisible = !items.Collapsed;
	                                var menu = (MainMasterPageModel)((MainMasterPage)_menuPage).BindingContext;
	                                menu.Items = new ObservableCollection<CustomNavigationItemModel>(this.PageMetaData.Where(o => o.IsVisible && !o.IsHidden));
	                            });
	                        }), null, isOutcome ? NavigationItemTypes.PatientSelected : NavigationItemTypes.ConsultationSelected);
	                    // IsButton is reset to false after the Add call set it to true, so the
	                    // header counts as a normal entry in SetListSource's rule of two or fewer
	                    // non-button items.
	                    addConsultationPageMetadata.IsGroupHeader = true;
	                    addConsultationPageMetadata.IsButton = false;
	                    addConsultationPageMetadata.QuestionnaireGroupId = questionnaire.Id;
	                    addConsultationPageMetadata.QuestionnaireCategoryId = questionnaire.QuestionnaireCategoryId;
                    }
	            }

	            // ParticipantsSelected applies only when the category came through a batch type
	            // and this group is itself a batch group; otherwise the item belongs to the
	            // consultation context. Both branches also add the QuestionnaireCategory tag.
	            var type = isOutcome ? NavigationItemTypes.PatientSelected : NavigationItemTypes.ConsultationSelected;
	            
	            if (questionnaireBatchCategoryIds.Contains(questionnaire.QuestionnaireCategoryId) &&
	                questionnaireBatchGroupIds.Contains(questionnaire.Id))
	            {
	                type = NavigationItemTypes.ParticipantsSelected;
	            }
	            else type = NavigationItemTypes.ConsultationSelected;

	            // Multiple groups use the multiple-entry builder page. The identifier
	            // "categoryId|groupName" keeps groups with the same name in different categories
	            // apart, while the header shows the group name. Init data is the tuple (group Id,
	            // isOutcome).
	            if (questionnaire.Multiple.GetValueOrDefault())
	            {
	                var pageMetadata = this.AddPageWithMetaDataWithHeader<QuestionnaireBuilderMultiplePageModel>(
	                    $"{questionnaire.QuestionnaireCategoryId.ToString()}|{questionnaire.Name}", null,
	                    "\uF46D",
	                    "medication_blue.png", questionnaireCategories[questionnaire.QuestionnaireCategoryId].Item2, navigationCommand: null,
	                    initData: new Tuple<Guid, bool>(questionnaire.Id, isOutcome), navType: new[] { type, NavigationItemTypes.QuestionnaireCategory }
	                );
	                pageMetadata.Collapsed = true;
	                pageMetadata.QuestionnaireGroupId = questionnaire.Id;
	                pageMetadata.QuestionnaireCategoryId = questionnaire.QuestionnaireCategoryId;
	                // IsChildItem marks items that sit under a category header; a non-empty
	                // MobileNavIcon replaces the default icon.
	                pageMetadata.IsChildItem = hasMore;
	                if (!string.IsNullOrEmpty(questionnaire.MobileNavIcon)) pageMetadata.ImageSource = questionnaire.MobileNavIcon;
	            }
	            else
	            {
	                var pageMetadata = this.AddPageWithMetaDataWithHeader<QuestionnaireBuilderPageModel>(
	                    $"{questionnaire.QuestionnaireCategoryId.ToString()}|{questionnaire.Name}", null,
	                    "\uF46D",
	                    "medication_blue.png", questionnaireCategories[questionnaire.QuestionnaireCategoryId].Item2, navigationCommand: null,
	                    initData: new Tuple<Guid, bool>(questionnaire.Id, isOutcome), navType: new[] { type, NavigationItemTypes.QuestionnaireCategory }
	                );
	                pageMetadata.Collapsed = true;
	                pageMetadata.QuestionnaireGroupId = questionnaire.Id;
	                pageMetadata.QuestionnaireCategoryId = questionnaire.QuestionnaireCategoryId;
	                pageMetadata.IsChildItem = hasMore;
	                if (!string.IsNullOrEmpty(questionnaire.MobileNavIcon)) pageMetadata.ImageSource = questionnaire.MobileNavIcon;
	            }
	        }

	        // The items in this block are added only when the user has the batch maintenance
	        // permission.
	        if (App.UserPermissionWithRights.Any(s=> s.Permission == PermissionList.ConsultationBatchMaintenance))
	        {
	            this.AddPageWithMetaDataWithHeader<ConsultationBatchTypeListPageModel>("Consultation Batches", "Consultation Batches", "\uF46D", "add_white_solid.png", "1. Details", navType: NavigationItemTypes.BookingSelected);
	            this.AddPageWithMetaDataWithHeader<ParticipantListPageModel>("Participants", "View Participants", "\uF46D",
	                "add_white_solid.png", "Details", navType: NavigationItemTypes.ParticipantsSelected);
	        }

	        // Woundcare items: the list pages belong to the consultation context, while the single
	        // Wound and Progress detail pages are tagged for the participants and booking
	        // contexts.
	        if (App.UserPermissionWithRights.Any(z => z.Permission == PermissionList.ConsultationWoundcareProjectMaintenance))
	        {
	            this.AddPageWithMetaDataWithHeader<ProfileBuilderPageModel>("Woundcare Assessment", "Woundcare Assessment Details", "\uF46D", "add_white_solid.png", "1. Details", 
	                navType: NavigationItemTypes.ConsultationSelected, initData: new Tuple<ProfileBuilderSetup, Guid?>(new ProfileBuilderSetup()
	                {PageTitle = "Woundcare Assessment", Type = typeof(WoundcareAssessment)}, null));
	            this.AddPageWithMetaDataWithHeader<WoundcareWoundListPageModel>("Wounds", "Assessment Wound List", "\uF728", "add_white_solid.png", "1. Details", navType: NavigationItemTypes.ConsultationSelected);
	            this.AddPageWithMetaDataWithHeader<ProfileBuilderPageModel>("Wound", "Wound Details", "\uF0AE", "medication_blue.png", "Wound",
	                navType: new[] {NavigationItemTypes.ParticipantsSelected, NavigationItemTypes.BookingSelected}, initData: new Tuple<ProfileBuilderSetup, Guid?>(new ProfileBuilderSetup()
	                {PageTitle = "Wound", Type = typeof(WoundcareWound)}, null));
	            this.AddPageWithMetaDataWithHeader<WoundcareProgresListPageModel>("Progresses", "Assessment Progress List", "\uF0AE", "add_white_solid.png", "1. Details", navType: NavigationItemTypes.ConsultationSelected);
	            this.AddPageWithMetaDataWithHeader<ProfileBuilderPageModel>("Progress", "Progress Details", "\uF0AE", "medication_blue.png", "4. Progress", 
	                navType: new[] {NavigationItemTypes.ParticipantsSelected, NavigationItemTypes.BookingSelected}, initData: new Tuple<ProfileBuilderSetup, Guid?>(new ProfileBuilderSetup()
	                {PageTitle = "Progress", Type = typeof(WoundcareProgres)}, null));
	        }

	        // The header shown is "Documents", and init data true is passed to the cabinet page
	        // model.
	        if (App.UserPermissionWithRights.Any(o => o.Permission == PermissionList.ConsultationClinicalDocsMaintenance)) this.AddPageWithMetaDataWithHeader<DigitalCabinetPageModel>("Consultation|Documents", null, "\uF478",
	            "medication_blue.png", initData: true, navType: NavigationItemTypes.ConsultationSelected);
        }

        FreshMasterDetailNavigationContainer IShellMasterDetailContainer.GetMDNavContainer()
        {
            return this;
        }

        /// <summary>
        /// Returns a new collection holding only the items tagged Main, so changing it does not
        /// change PageMetaData.
        /// </summary>
        public ObservableCollection<INavigationItemModel> GetPageMetaData()
        {
            return new ObservableCollection<INavigationItemModel>(PageMetaData.Where(o => o.NavTypes.Contains(NavigationItemTypes.Main)));
        }

        public FreshMasterDetailNavigationContainer GetBaseContainer()
        {
            return this;
        }

        /// <summary>
        /// Pages registered through AddPage pass through here. Existing navigation, master-detail
        /// and tabbed pages are kept as they are so they are not nested, and any other page is
        /// wrapped in a NavigationPage with the primary bar colour.
        /// </summary>
        protected override Page CreateContainerPage(Page page)
        {
	        if (page is NavigationPage || page is MasterDetailPage || page is TabbedPage) return page;
	        var navigationContainer = new NavigationPage(page);
	        navigationContainer.BarBackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];

	        return navigationContainer;
        }

        /// <summary>
        /// An item that is not a CustomNavigationItemModel becomes null through the "as" cast,
        /// which SetListSource treats as no selection.
        /// </summary>
        void IShellMasterDetailContainer.SetListSource(NavigationItemTypes? nav, bool setSource, INavigationItemModel selectedNavItem, bool openMenu, bool forceCloseMenu)
            => SetListSource(nav, setSource, selectedNavItem as CustomNavigationItemModel, openMenu, forceCloseMenu);

        /// <summary>
        /// Recomputes visibility from the navigation context, replaces the menu's items, picks the
        /// selected entry and shows its page, and decides whether the menu stays open.
        /// </summary>
        public void SetListSource(NavigationItemTypes? nav = null, bool setSource = true, CustomNavigationItemModel selectedNavItem = null, bool openMenu = true, bool forceCloseMenu = false)
        {
	        if (nav != null) CurrentNavigation = nav.Value;
            
            var menu = (MainMasterPageModel)((MainMasterPage)this._menuPage).BindingContext;
            // On the first call the menu is seeded with the whole list, before any filtering.
            if (menu.Items == null) menu.Items = new ObservableCollection<CustomNavigationItemModel>(PageMetaData);

            // All items are hidden and then only the current context's non-hidden items are shown
            // again, so group collapse state set by header taps is overwritten here.
            foreach (var pageItem in this.PageMetaData.Where(o => o.IsVisible).ToList()) pageItem.IsVisible = false;

            var result = this.PageMetaData.Where(o => o.NavTypes.Contains(CurrentNavigation) && !o.IsHidden);

            foreach (var navItem in result) navItem.IsVisible = true;
            
            if (setSource)
            {
                var pages = this.PageMetaData.Where(o => o.IsVisible).ToList();
                // pages is taken before the main-thread assignment, and the selection logic below
                // works from that snapshot.
                Device.BeginInvokeOnMainThread(() =>
                {
                    menu.Items = new ObservableCollection<CustomNavigationItemModel>(pages);
                });

                // In the consultation context, with no item given, the first non-header item is
                // chosen so a group header is not auto-selected. Example: [Vitals header, BP,
                // Pulse] gives BP.
                if (nav == NavigationItemTypes.ConsultationSelected && menu.Items.Count > 1 && selectedNavItem == null) selectedNavItem = pages.Where(o=> o.IsGroupHeader == false).FirstOrDefault();
                // The separate Home control is shown only when the filtered list has no item named
                // "Home".
                menu.ShowHome = !pages.Any(o => o.Identifier == "Home");
                menu.IsOnRootPage = nav == NavigationItemTypes.Home || CurrentNavigation == NavigationItemTypes.Home;

                if (pages.Count > 0)
                {
                    // With no item given, the first filtered item is selected and shown, and the
                    // menu's open state is left unchanged.
                    if (selectedNavItem == null)
                    {
                        var firstItem = pages.First();
                        SetSelectedNavItem(firstItem, true);
                        menu.Loading = false;
                    }
                    else
                    {
                        SetSelectedNavItem(selectedNavItem, true);
                        menu.Loading = false;
                        if (forceCloseMenu) SetIsPresented(false);
                        else
                        {
                            // Short lists close the menu. Example: three visible items with one of
                            // them a button leave two non-button items, so the menu closes;
                            // otherwise openMenu decides.
                            if (pages.Where(o => o.IsButton == false).Count() <= 2) SetIsPresented(false);
                            else SetIsPresented(openMenu);
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Rebuilds the menu from the current IsVisible flags without recomputing them, shows the
        /// first visible item's page, selects it and scrolls it into view.
        /// </summary>
        public void RefreshListSource(NavigationItemTypes? nav = null)
        {
            var menu = (MainMasterPageModel) ((MainMasterPage)this._menuPage).BindingContext;
            menu.Items = new ObservableCollection<CustomNavigationItemModel>(this.PageMetaData.Where(o => o.IsVisible));
            var pages = menu.Items.ToList();
            if (pages.Count > 0)
            {
                var firstItem = pages.First();
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The check compares against the already-registered page, so an unchanged
                    // Detail is not reassigned.
                    if (Detail == Pages[firstItem.Identifier]) return;

                    Detail = Pages[firstItem.Identifier];
                });
                
                // False because Detail is already handled by the main-thread action above.
                SetSelectedNavItem(firstItem, false);
                ((MainMasterPage)this._menuPage).GetMenuListView().ScrollItemIntoView(firstItem);
            }
        }

        /// <summary>
        /// Creates the menu page, seeds its list, wires taps to navigation and installs it as
        /// Master inside a titled NavigationPage.
        /// </summary>
        protected override void CreateMenuPage(string menuPageTitle, string menuIcon = null)
        {
            _menuPage = FreshPageModelResolver.ResolvePageModel<MainMasterPageModel>();
            _menuPage.Title = menuPageTitle;

            // PageMetaData may still be empty here, so this mainly gives the menu a non-null Items
            // collection.
            SetListSource();

            ((MainMasterPage)_menuPage).GetMenuListView().ItemTapped += (sender, args) =>
            {
                if (args.Item == null) return;

                ((MainMasterPageModel) _menuPage.BindingContext).Loading = true;
                ((MainMasterPageModel) _menuPage.BindingContext).SelectedItem = args.Item;

                var selectedItem = (CustomNavigationItemModel) args.Item;
                // An item with a navigation command, such as a group header or the tutorial
                // button, only runs its command; Detail is not changed.
                if (selectedItem.NavigationCommand != null)
                {
                    selectedItem.NavigationCommand.Execute(null);
                }
                else if (Pages.ContainsKey(selectedItem.Identifier))
                {
                    // ClickActionCommand receives the tapped item and runs before the page swap.
                    if (selectedItem.ClickActionCommand != null)
                    {
                        selectedItem.ClickActionCommand.Execute(selectedItem);
                    }

                    var switchPageInstance = Pages[selectedItem.Identifier];
                    // The page title becomes the item's Identifier, which can differ from the
                    // header shown in the menu.
                    switchPageInstance.Title = selectedItem.Identifier;
                    
                    // The swap, the remembered identifier and closing the menu happen together on
                    // the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _previousPage = Detail;
                        Detail = switchPageInstance;
                        CurrentPageIdentifier = selectedItem.Identifier;
                        SetIsPresented(false);
                    });
                }

                ((MainMasterPageModel) _menuPage.BindingContext).Loading = false;
            };

            var navigationContainer = new NavigationPage(_menuPage) {Title= "CYVOVAN Framework"};
            
            if (!string.IsNullOrEmpty(menuIcon))
            {
                navigationContainer.Icon = menuIcon;
            }
            Master = navigationContainer;
        }

        /// <summary>
        /// Returns null when the page is not an IPageController; otherwise it returns the first
        /// internal child subtree that holds an element of type T with that x:Name.
        /// </summary>
        public T FindTemplateElementByName<T>(Page page, string name) where T : Element
        {
            if (!(page is IPageController pageController)) return null;
            return pageController.InternalChildren.Select(child => child.FindByName<T>(name)).FirstOrDefault(obj => obj != null);
        }

        /// <summary>
        /// Unlike the header variants, the page is registered at once rather than on the main
        /// thread, and GroupHeader is left null. The header is the text after the first '_'.
        /// Example: "Item_Blood" gives "Blood".
        /// </summary>
        public void AddPageWithMetaData<T>(string pageName, string pageSubHeader, string pageImageSource, string buttonBarImageSource, ICommand navigationCommand = null, object initData = null, params NavigationItemTypes[] navType) where T : FreshBasePageModel
        {
            if (navigationCommand == null)
            {
                this.AddPage<T>(pageName, initData);
            }

            this.PageMetaData.Add(new CustomNavigationItemModel()
            {
                ImageSource = pageImageSource, PageHeader = pageName.Contains("_") ? pageName.Substring(pageName.IndexOf("_") + 1, pageName.Length - pageName.IndexOf("_") - 1) : pageName, Identifier = pageName, PageSubHeader = pageSubHeader,
	            NavigationCommand = navigationCommand, NavTypes = navType, ButtonBarImageSource = buttonBarImageSource
            });
        }

        /// <summary>
        /// Adds only the metadata and never registers a page, whatever initData is; GroupHeader
        /// defaults to "Main".
        /// </summary>
        public CustomNavigationItemModel AddPageWithMetaDataWithHeaderNonButton<T>(string pageName, string pageSubHeader, string pageImageSource,
	        string buttonBarImageSource, string groupHeader = null, ICommand navigationCommand = null, object initData = null, params NavigationItemTypes[] navType) where T : FreshBasePageModel
        {
	        CustomNavigationItemModel navModel = null;

	        navModel = new CustomNavigationItemModel()
            {
                ImageSource = pageImageSource, PageHeader = pageName.Contains("_") ? pageName.Substring(pageName.IndexOf("_") + 1, pageName.Length - pageName.IndexOf("_") - 1) : pageName, Identifier = pageName, PageSubHeader = pageSubHeader,
                NavigationCommand = navigationCommand, NavTypes = navType, ButtonBarImageSource = buttonBarImageSource, GroupHeader = groupHeader ?? "Main"
            };

            this.PageMetaData.Add(navModel);

            return navModel;
        }

        /// <summary>
        /// Without a command, page registration is queued on the main thread, replacing any page
        /// with the same key and dropping errors, while the metadata is added at once. With a
        /// command no page exists and the item is marked as a button. Header: text after the first
        /// '|', else after the first '_'. Example: "Search|Patients" gives "Patients".
        /// </summary>
        public CustomNavigationItemModel AddPageWithMetaDataWithHeader<T>(string pageName, string pageSubHeader, string pageImageSource,
            string buttonBarImageSource, string groupHeader = null, ICommand navigationCommand = null, object initData = null, 
            params NavigationItemTypes[] navType) where T : FreshBasePageModel
        {
            CustomNavigationItemModel navModel = null;
            if (navigationCommand == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try{
                        if (Pages.ContainsKey(pageName)) Pages.Remove(pageName);
                        this.AddPage<T>(pageName, initData);
                    }
                    catch
                    {
						//Ignore
                    }
                });

	            navModel = new CustomNavigationItemModel()
	            {
		            ImageSource = pageImageSource, PageHeader = pageName.Contains("|") ? pageName.Substring(
			                pageName.IndexOf("|") + 1, pageName.Length - pageName.IndexOf("|") - 1) :
		                pageName.Contains("_") ? pageName.Substring(pageName.IndexOf("_") + 1,
			                pageName.Length - pageName.IndexOf("_") - 1) : pageName,
		            PageSubHeader = pageSubHeader, Identifier = pageName, NavigationCommand = navigationCommand,
		            NavTypes = navType, ButtonBarImageSource = buttonBarImageSource,
		            GroupHeader = groupHeader ?? "Main"
	            };
            }
            else
            {
	            navModel = new CustomNavigationItemModel()
	            {
		            ImageSource = pageImageSource, PageHeader = pageName.Contains("|") ? pageName.Substring(
			                pageName.IndexOf("|") + 1, pageName.Length - pageName.IndexOf("|") - 1) :
		                pageName.Contains("_") ? pageName.Substring(pageName.IndexOf("_") + 1,
			                pageName.Length - pageName.IndexOf("_") - 1) : pageName,
		            Identifier = pageName, PageSubHeader = pageSubHeader, NavigationCommand = navigationCommand,
		            NavTypes = navType, ButtonBarImageSource = buttonBarImageSource,
		            GroupHeader = groupHeader ?? "Main", IsButton = true
	            };
            }
            this.PageMetaData.Add(navModel);

            return navModel;
        }

        /// <summary>
        /// Same as AddPageWithMetaDataWithHeader's page branch, plus a ClickActionCommand that the
        /// tap handler runs before swapping to the page.
        /// </summary>
        public CustomNavigationItemModel AddPageWithMetaDataWithHeaderPostAction<T>(string pageName, string pageSubHeader, string pageImageSource,
	        string buttonBarImageSource, string groupHeader = null, ICommand navigationCommand = null, object initData = null, ICommand clickAction = null,
	        params NavigationItemTypes[] navType) where T : FreshBasePageModel
        {
	        CustomNavigationItemModel navModel = null;
	        if (navigationCommand == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (Pages.ContainsKey(pageName)) Pages.Remove(pageName);
                        this.AddPage<T>(pageName, initData);
                    }
                    catch (Exception e)
                    {
                        // ignored
                    }
                });

	            navModel = new CustomNavigationItemModel()
	            {
		            ImageSource = pageImageSource, PageHeader = pageName.Contains("|") ? pageName.Substring(
			                pageName.IndexOf("|") + 1, pageName.Length - pageName.IndexOf("|") - 1) :
		                pageName.Contains("_") ? pageName.Substring(pageName.IndexOf("_") + 1,
			                pageName.Length - pageName.IndexOf("_") - 1) : pageName,
		            PageSubHeader = pageSubHeader, Identifier = pageName, NavigationCommand = navigationCommand,
		            NavTypes = navType, ButtonBarImageSource = buttonBarImageSource,
		            GroupHeader = groupHeader ?? "Main", ClickActionCommand = clickAction
	            };
            }
            this.PageMetaData.Add(navModel);

            return navModel;
        }

        /// <summary>
        /// Matches PageHeader ignoring case through ToUpper; two items with that header make
        /// SingleOrDefault throw. Only the ListView's SelectedItem changes here, and Detail is not
        /// assigned in this method.
        /// </summary>
        public void ExternalNavigateTo(string pageHeader)
        {
            var pageNavModel = this.PageMetaData.ToList().SingleOrDefault(s => s.PageHeader.ToUpper() == pageHeader.ToUpper());

            if (pageNavModel != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _previousPage = Detail;
                    if (((MainMasterPage) _menuPage).GetMenuListView().SelectedItem != pageNavModel)
                        ((MainMasterPage) _menuPage).GetMenuListView().SelectedItem = (pageNavModel);
                });
            }
        }

        /// <summary>
        /// When wrapNavigationPage is false the page is used as given, unless it is already Detail.
        /// Otherwise a NavigationPage is restyled in place, and any other page is wrapped in a
        /// FreshNavigationContainer with the same colours.
        /// </summary>
        public void SetDetailPageExternally(Page page, bool wrapNavigationPage = true)
        {
	        Device.BeginInvokeOnMainThread(() =>
			{
				_previousPage = Detail;
	        
				if (!wrapNavigationPage)
				{
					if (Detail == page) return;
					Detail = page;
				}
				else
				{
					if (page is NavigationPage navigationPage)
					{
						navigationPage.BarBackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
						navigationPage.BackgroundColor = Color.White;
						navigationPage.BarTextColor = Color.White;
						Detail = page;
					}
					else
					{					
						var navigationContainer = new FreshNavigationContainer(page);
						navigationContainer.BarBackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
						navigationContainer.BackgroundColor = Color.White;
						navigationContainer.BarTextColor = Color.White;
						Detail = navigationContainer;
					}
				}
			});
        }

        /// <summary>
        /// Both steps run on the main thread. The menu selection changes only for items that are in
        /// PageMetaData, and Detail changes only when a page is registered under the identifier and
        /// differs from the current one.
        /// </summary>
        public void SetSelectedNavItem(CustomNavigationItemModel navigationItemModel, bool setDetailPage = false)
        {
	        Device.BeginInvokeOnMainThread(() =>
	        {
		        if (PageMetaData.Contains(navigationItemModel))
			        ((MainMasterPageModel) _menuPage.BindingContext).SelectedItem = navigationItemModel;
	        });
	        

			if (setDetailPage)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					if (Pages.ContainsKey(navigationItemModel.Identifier))
						if (Detail != Pages[navigationItemModel.Identifier])
						{
							CurrentPageIdentifier = navigationItemModel.Identifier;
							Detail = Pages[navigationItemModel.Identifier];
						}
				});
			}
		}

		public void NavigateNextItem()
		{
			SetIsPresented(false);

			// If the selected item is not in PageMetaData, IndexOf gives -1 and the search below
			// starts from the first entry.
			var currentIndex = PageMetaData.IndexOf((CustomNavigationItemModel) ((MainMasterPageModel) _menuPage.BindingContext).SelectedItem);
			// Takes the next visible, non-hidden entry after the current one. Example: selection
			// at index 3 with index 4 hidden moves to index 5; none found leaves the page
			// unchanged.
			var nextItem = PageMetaData.Skip(currentIndex + 1).FirstOrDefault(o=> o.IsVisible && !o.IsHidden);
			if (nextItem != null) SetSelectedNavItem(nextItem, true);
		}

		public void SetIsPresented(bool presented)
        {
            // Marshalled so callers on background threads can open or close the menu.
            Device.BeginInvokeOnMainThread(() => IsPresented = presented);
        }

        /// <summary>
        /// A back tap in a page's header acts as the hardware back button.
        /// </summary>
        public void TriggerBackButtonPressed()
        {
            OnBackButtonPressed();
        }

        /// <summary>
        /// Opens the side menu.
        /// </summary>
        public void PresentMasterDetailContainer()
        {
            SetIsPresented(true);
        }

        /// <summary>
        /// A downloaded profile of the user: the menu reloads the names and picture it shows.
        /// </summary>
        public async Task SetUser(Torretec.Common.Models.User user)
        {
            if (_menuPage?.BindingContext is MainMasterPageModel menu)
                await menu.LoadUser(true);
        }

        /// <summary>
        /// Checked in priority order: open menu, pushed page, woundcare detail, progress,
        /// consultation, patient, then home. Returning true consumes the press; only
        /// CloseAppTimerCheck can return false, which lets the platform handle back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsPresented)
            {
                SetIsPresented(false);
                return true;
            }
                
            // A page model with a previous page model was pushed, so back pops the inner
            // navigation stack.
            if (Detail is NavigationPage navigation && navigation.CurrentPage?.BindingContext is FreshBasePageModel pageModel)
            {
                if (pageModel.PreviousPageModel != null)
                {
                    pageModel.CurrentPage.Navigation.PopAsync();
                    return true;
                }
                
                if (pageModel is ProfileBuilderPageModel builder)
                {
                    // Leaving a wound detail clears the wound Id and returns to the "Wounds" list
                    // in the consultation context with the menu kept closed; the progress branch
                    // below does the same for "Progresses".
                    if (builder.PageSetup != null && builder.PageSetup.Item1.Type == typeof(WoundcareWound))
                    {
	                    _selectedUser.WoundcareWoundId = null;
	                    var item = this.PageMetaData.ToList().FirstOrDefault(o => o.Identifier == "Wounds");
	                    this.SetListSource(NavigationItemTypes.ConsultationSelected, true, item, false);
	                    ((MainMasterPageModel) _menuPage.BindingContext).IsProgressSelected = false;
	                    ((MainMasterPageModel) _menuPage.BindingContext).IsConsultationSelected = true;
	                    return true;
                    }
                    
                    if (builder.PageSetup != null && builder.PageSetup.Item1.Type == typeof(WoundcareProgres))
                    {
	                    _selectedUser.WoundcareProgressId = null;
	                    var item = this.PageMetaData.ToList().FirstOrDefault(o => o.Identifier == "Progresses");
	                    this.SetListSource(NavigationItemTypes.ConsultationSelected, true, item, false);
	                    ((MainMasterPageModel) _menuPage.BindingContext).IsProgressSelected = false;
	                    ((MainMasterPageModel) _menuPage.BindingContext).IsConsultationSelected = true;
	                    return true;
                    }
                }
            }

            // A selected progress sends the user back to the consultation through the menu's
            // command.
            if (_selectedUser.WoundcareProgressId != null && _selectedUser.WoundcareProgressId != Guid.Empty)
            {
	            ((MainMasterPageModel) _menuPage.BindingContext).ConsultationCommand.Execute(null);
	            return true;
            }

	        // Inside a consultation, back goes to Home in the patient app and to the patient's
	        // home otherwise.
	        if (_selectedUser.ConsultationId != null && _selectedUser.ConsultationId != Guid.Empty)
	        {
                if (_selectedUser.IsPatientApp) NavigateHome();
                else NavigatePatientHome();
	            return true;
	        }

	        if (_selectedUser.SelectedPatientId != null && _selectedUser.SelectedPatientId != Guid.Empty)
	        {
	            if (_selectedUser.IsPatientApp)
	            {
	                NavigateHome();
	            }
	            else
	            {
	                // From the patient home page back goes to Home, and from any other patient
	                // page it goes to the patient home.
	                if (Detail is NavigationPage nav)
	                {
	                    if (nav.CurrentPage is SpPatientHomePage) NavigateHome();
	                    else NavigatePatientHome();
                    }
                }

	            return true;
	        }

	        if (Detail is NavigationPage navigationPage)
	        {
	            // On Home the double-press exit check decides; on any other page back goes to
	            // Home.
	            if (navigationPage.CurrentPage is HomePage)
	            {
	                return CloseAppTimerCheck();
                }

	            ((MainMasterPageModel) _menuPage.BindingContext).HomeCommand.Execute(null);
	            return true;
	        }

	        return true;
        }

        public void NavigateHome()
        {
	        ((MainMasterPageModel) _menuPage.BindingContext).HomeCommand.Execute(null);
        }

        public void NavigatePatientHome()
        {
	        ((MainMasterPageModel) _menuPage.BindingContext).PatientCommand.Execute(null);
        }

        /// <summary>
        /// The first back press on a root list page starts the timer, shows a toast and consumes
        /// the press; a second press soon after returns false so the app can exit. Elapsed.Seconds
        /// is the whole-second part, so 2.9 s still exits while 3.1 s restarts the window.
        /// </summary>
        bool CloseAppTimerCheck()
        {
            return Task.Factory.StartNew(async () =>
            {
                var page = Detail;
                if (page is NavigationPage navPage)
                {
                    if (navPage.CurrentPage is ScheduledConsultationsListPage || navPage.CurrentPage is PatientListPage || navPage.CurrentPage is HomePage)
                    {
                        if (timer == null)
                        {
                            timer = new Stopwatch();
                            timer.Start();
                            UserDialogs.Instance.Toast("Press back again to exit app", TimeSpan.FromSeconds(2));
                            return true;
                        }

                        if (timer.Elapsed.Seconds <= 2) return false;

                        timer = new Stopwatch();
                        timer.Start();
                        UserDialogs.Instance.Toast("Press back again to exit app", TimeSpan.FromSeconds(2));
                        return true;
                    }

                    // Other pages, and a Detail that is not a NavigationPage, consume the press
                    // without exiting.
                    return true;
                }

                return true;
            }).Result.Result;
        }

        /// <summary>
        /// Menu entry with the state that drives filtering, grouping and collapsing in the menu.
        /// </summary>
        public class CustomNavigationItemModel : NavigationItemModel
        {
            /// <summary>
            /// Key into Pages for entries that have a page; the shown header is derived from it.
            /// </summary>
            public string Identifier { get; set; } 
            /// <summary>
            /// Holds the category name for questionnaire items, which is how a header's toggle
            /// finds its children; defaults to "Main".
            /// </summary>
            public string GroupHeader { get; set; }
            public bool Collapsed { get; set; }
            public bool IsGroupHeader { get; set; }
            /// <summary>
            /// Recomputed by SetListSource from NavTypes and flipped by group header toggles;
            /// IsHidden excludes an item regardless.
            /// </summary>
            public bool IsVisible { get; set; }
            public bool IsChildItem { get; set; }

            public Guid? ConsultationBatchId { get; set; }
            public Guid? QuestionnaireGroupId { get; set; }
            public Guid? QuestionnaireCategoryId { get; set; }

            /// <summary>
            /// True when the identifier contains '_', the same separator the Add methods use to
            /// derive a header.
            /// </summary>
            public bool IsInstance => Identifier.Contains("_");
            public bool IsButton { get; set; }
            /// <summary>
            /// True when the image source has any character above 255, which sets glyph strings
            /// apart from file names such as "chart_blue.png".
            /// </summary>
            public bool IsFAIcon => ImageSource != null && ImageSource.Any(c => c > 255);
            public bool IsHidden { get; set; }
            public ICommand ClickActionCommand { get; set; }
        }
    }
}
