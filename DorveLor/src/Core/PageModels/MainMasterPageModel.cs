/*
 * Holds the state behind the app's master menu inside a shell master-detail container: bindable
 * flags for what is selected (patient, consultation, batch, progress) and the organisation and
 * project pickers. Choosing an organisation refilters the projects and may move the selected
 * project, while a project change can be vetoed afterwards by the current detail page. Init wires
 * the sync service, the video call provider, push notifications and MessagingCenter channels,
 * routing each incoming message to a navigation handler. A token refresh that fails on bad
 * credentials signs the user out once, guarded by LogoutTriggered. TriggerReloadAppPopup restarts
 * the app to the sign-in page and replays a successful login.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FreshMvvm;
using CYVOVAN.Core.Models;
using CYVOVAN.Core.Models.Mobile;
using CYVOVAN.Core.Providers.Interfaces;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.Providers.Interfaces;
using DorveLor.Providers.Interfaces;
using IdentityModel.Client;
using Torretec.Common;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using Plugin.LocalNotifications;
using Repository;
using Repository.Models;
using Repository.Models.ViewModels;
using Rg.Plugins.Popup.Contracts;
using SignaturePad.Forms;
using SMBLibrary;
using SQLite;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Encoding = System.Text.Encoding;
using FileAttributes = System.IO.FileAttributes;
using CyvovanModelPerson = CYVOVAN.Core.Models.Mobile.Person;
using Location = Xamarin.Essentials.Location;
using Math = System.Math;
using Newtonsoft.Json.Serialization;
using Acr.UserDialogs.Forms;
using Torretec.Common.Models;
using Telerik.XamarinForms.ConversationalUI;
using Newtonsoft.Json.Linq;
using System.ComponentModel.DataAnnotations;

namespace DorveLor.Core.PageModels
{
    public partial class MainMasterPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Injected services, held for the page model's lifetime; _shell is later cast to
        /// ShellMasterDetailContainer to reach its current page, pages and flyout.
        /// </summary>
        private IShellMasterDetailContainer _shell;
        private ICyvovanRepo _cyvovanRepo;
        private ICredentialService _cred;
        public ISelectedUser _selectedUser;
        private ISyncDataProvider<SyncAction> _sync;
        private IRepoService<SQLiteAsyncConnection> _repo;
        private IVideoCallProvider _videoCallProvider;
        private IPatientPractitionerConnectivity _patientPractitionerConnectivityHandler;
        private IWebApiComms _webApi;

        int practitionerOfflineCount = 0;
        bool timerStarted = false;

        private ICommand _patientListCommand;
        private ICommand _scheduledConsultationListCommand;
        private ICommand _patientCommand;
        private ICommand _consultationCommand;
        private string _userName;
        private ICommand _signOutCommand;
        private DBUser _currentUser;
        private Dictionary<Guid, List<QuestionnaireDependant>> _seperateQuestionnaireCategoriesDependants;
        private Dictionary<Guid, List<QuestionnaireDependant>> _seperateQuestionnaireGroupDependants;
        private string _patientName;

        public MainMasterPageModel(IShellMasterDetailContainer shell,
                                   ICyvovanRepo cyvovanRepo,
                                   ICredentialService cred,
                                   ISelectedUser selectedUser,
                                   IRepoService<SQLiteAsyncConnection> repo,
                                   ISyncDataProvider<SyncAction> sync,
                                   IWebApiComms webApi,
                                   IVideoCallProvider videoCallProvider,
                                   IPatientPractitionerConnectivity patientPractitionerConnectivity)
        {
            _shell = shell;
            _cyvovanRepo = cyvovanRepo;
            _cred = cred;
            _selectedUser = selectedUser;
            _repo = repo;
            _sync = sync;
            _webApi = webApi;
            _videoCallProvider = videoCallProvider;
            _patientPractitionerConnectivityHandler = patientPractitionerConnectivity;
            // Only a TokenResponse whose ErrorDescription is exactly
            // "invalid_username_or_password" leads to sign-out; any other refresh error passes
            // through here untouched.
            webApi.OnTokenRefreshError += async (sender, o) =>
            {
                // Also the invalid username and password.
                if (o is TokenResponse tokenResponse && tokenResponse.ErrorDescription == "invalid_username_or_password")
                {
                    // LogoutTriggered stops later failed refreshes from running the sign-out
                    // command again once it has run.
                    if (!LogoutTriggered)
                    {
                        // The sign-out command drives the UI, so it runs on the main thread; the
                        // flag is set after Execute returns.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SignOutCommand.Execute(null);
                            LogoutTriggered = true;
                        });
                    }
                }
            };
        }

        #region Observable properties

        /// <summary>
        /// Starts true, so the menu assumes the root page until told otherwise.
        /// </summary>
        private bool _isOnRootPage = true;
        public bool IsOnRootPage
        {
            get => _isOnRootPage;
            set
            {
                if (_isOnRootPage == value)
                    return;

                _isOnRootPage = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Workflow values stored as ints, so they are compared against a workflow's numeric value
        /// rather than the enum itself (13 entries).
        /// </summary>
        public List<int> WorkflowToShowStatusPage = new List<int> { (int)QuestionnaireWorkflow.E_Consent, (int)QuestionnaireWorkflow.InitialSurveys, (int)QuestionnaireWorkflow.ConsultationForm, (int)QuestionnaireWorkflow.NEXTSurvey, (int)QuestionnaireWorkflow.InClinicSign, (int)QuestionnaireWorkflow.DigitalSign, (int)QuestionnaireWorkflow.Payment, (int)QuestionnaireWorkflow.Invoice, (int)QuestionnaireWorkflow.AdditionalServices, (int)QuestionnaireWorkflow.Certificates, (int)QuestionnaireWorkflow.LinkedReferral, (int)QuestionnaireWorkflow.ConfirmationSummary, (int)QuestionnaireWorkflow.DynamicSurvey };
        private ObservableCollection<ControlLookup> _organisations;
        public ObservableCollection<ControlLookup> Organisations
        {
            get => _organisations;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check: a
                // new collection with the same items still replaces the old one and raises the
                // change.
                if (Equals(Organisations, value))
                    return;

                _organisations = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<ControlLookup> _projects;
        public ObservableCollection<ControlLookup> Projects
        {
            get => _projects;
            set
            {
                if (Equals(Projects, value))
                    return;

                _projects = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<ControlLookup> _filteredProjects;
        public ObservableCollection<ControlLookup> FilteredProjects
        {
            get => _filteredProjects;
            set
            {
                if (Equals(FilteredProjects, value))
                    return;

                _filteredProjects = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The navigation entries shown in the menu, built from the container's own item model
        /// type.
        /// </summary>
        private ObservableCollection<ShellMasterDetailContainer.CustomNavigationItemModel> _items;


        public ObservableCollection<ShellMasterDetailContainer.CustomNavigationItemModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                    return;

                _items = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Grouping settings for a bound list view; starts as an empty collection rather than null.
        /// </summary>
        private ObservableCollection<GroupDescriptorBase> _groupDescriptors = new ObservableCollection<GroupDescriptorBase>();
        private bool _logoutTriggered;

        /// <summary>
        /// Set once the credential-failure handler has signed the user out; read by that handler to
        /// skip repeat sign-outs.
        /// </summary>
        public bool LogoutTriggered
        {
            get => _logoutTriggered;
            set
            {
                if (_logoutTriggered == value)
                    return;

                _logoutTriggered = value;
                RaisePropertyChanged();
            }
        }




        private bool _isNewPatient;
        public bool IsNewPatient
        {
            get => _isNewPatient;
            set
            {
                if (_isNewPatient == value)
                    return;

                _isNewPatient = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Unlike the other properties, this raises the change with an explicit name and compares
        /// by reference.
        /// </summary>
        public ObservableCollection<GroupDescriptorBase> GroupDescriptors
        {
            get
            {
                return _groupDescriptors;
            }
            set
            {
                if (_groupDescriptors != value)
                {
                    _groupDescriptors = value;
                    RaisePropertyChanged(nameof(GroupDescriptors));
                }
            }
        }

        private bool _isPatientApp;
        public bool IsPatientApp
        {
            get => _isPatientApp;
            set
            {
                if (_isPatientApp == value)
                    return;

                _isPatientApp = value;
                RaisePropertyChanged();
            }
        }

        private bool _showHome = true;
        public bool ShowHome
        {
            get => _showHome;
            set
            {
                if (_showHome == value)
                    return;

                _showHome = value;
                RaisePropertyChanged();
            }
        }

        private bool _isPatientSelected = false;
        public bool IsPatientSelected
        {
            get
            {
                return _isPatientSelected;
            }
            set
            {
                if (_isPatientSelected == value) return;

                // When CurrentAppConfigEnvironment.IsFord is true, the scheduled consultations
                // menu entry follows patient selection: selecting a patient shows it, clearing the
                // patient hides it.
                if (Constants.CurrentAppConfigEnvironment.IsFord)
                    ShowScheduledConsultations = value;

                _isPatientSelected = value;

                RaisePropertyChanged();

            }
        }

        private bool _showScheduledConsultations = false;
        public bool ShowScheduledConsultations
        {
            get
            {
                return _showScheduledConsultations;
            }
            set
            {
                if (_showScheduledConsultations == value) return;

                _showScheduledConsultations = value;

                RaisePropertyChanged();

            }
        }

        private bool _isConsultationSelected = false;
        public bool IsConsultationSelected
        {
            get
            {
                return _isConsultationSelected;
            }
            set
            {
                if (_isConsultationSelected == value) return;

                _isConsultationSelected = value;

                RaisePropertyChanged();

            }
        }

        private bool _isConsultationBatchSelected = false;
        public bool IsConsultationBatchSelected
        {
            get
            {
                return _isConsultationBatchSelected;
            }
            set
            {
                if (_isConsultationBatchSelected == value) return;

                _isConsultationBatchSelected = value;

                RaisePropertyChanged();

            }
        }

        private bool _isProgressSelected = false;
        public bool IsProgressSelected
        {
            get { return _isProgressSelected; }
            set
            {
                if (_isProgressSelected == value) return;

                _isProgressSelected = value;

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Left as a plain double with no clamping; callers decide its range.
        /// </summary>
        private double _progress = 0;
        public double Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value) return;

                _progress = value;

                RaisePropertyChanged();
            }
        }

        private bool _showProgress = false;
        public bool ShowProgress
        {
            get { return _showProgress; }
            set
            {
                if (_showProgress == value) return;

                _showProgress = value;

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Besides the binding, every change is broadcast on MessagingCenter with sender
        /// "MasterLoading", message "Loading" and the new bool, so pages can follow the master's
        /// busy state without holding this page model.
        /// </summary>
        private bool _loading = false;
        public bool Loading
        {
            get { return _loading; }
            set
            {
                if (_loading == value) return;

                _loading = value;

                RaisePropertyChanged();

                // Sent only after an actual change, because the equality check above returns early
                // on repeated values.
                MessagingCenter.Instance.Send("MasterLoading", "Loading", value);
            }
        }

        private bool _hasMultipleProjects;
        public bool HasMultipleProjects
        {
            get => _hasMultipleProjects;
            set
            {
                if (_hasMultipleProjects == value)
                    return;

                _hasMultipleProjects = value;
                RaisePropertyChanged();
            }
        }

        private bool _hasMultipleOrganisations;
        public bool HasMultipleOrganisations
        {
            get => _hasMultipleOrganisations;
            set
            {
                if (_hasMultipleOrganisations == value)
                    return;

                _hasMultipleOrganisations = value;
                RaisePropertyChanged();
            }
        }

        private bool _showProjects;
        public bool ShowProjects
        {
            get => _showProjects;
            set
            {
                if (_showProjects == value)
                    return;

                _showProjects = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Compared with object.Equals, so two different instances that override Equals as equal do
        /// not raise a change.
        /// </summary>
        private object _selectedItem;
        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                    return;

                _selectedItem = value;

                RaisePropertyChanged();
            }
        }

        private string _selectedOrganisationName;
        public string SelectedOrganisationName
        {
            get => _selectedOrganisationName;
            set
            {
                // Ordinal comparison: names differing only in case count as a change.
                if (string.Equals(_selectedOrganisationName, value, StringComparison.Ordinal))
                    return;

                _selectedOrganisationName = value;
                RaisePropertyChanged();
            }
        }

        private string _selectedProjectName;
        public string SelectedProjectName
        {
            get => _selectedProjectName;
            set
            {
                if (string.Equals(_selectedProjectName, value, StringComparison.Ordinal))
                    return;

                _selectedProjectName = value;
                RaisePropertyChanged();
            }
        }

        private Guid _selectedOrganisationIdValue;
        private Guid _selectedProjectId;

        /// <summary>
        /// Backing property for the organisation id; setting it raises change notifications for
        /// SelectedOrganisationId as well, so a binding on the public property updates even though
        /// the public setter writes through here.
        /// </summary>
        private Guid _selectedOrganisationId
        {
            get => _selectedOrganisationIdValue;
            set
            {
                if (_selectedOrganisationIdValue == value)
                    return;

                _selectedOrganisationIdValue = value;
                RaisePropertyChanged(nameof(SelectedOrganisationId));
                RaisePropertyChanged(nameof(_selectedOrganisationId));
            }
        }
        /// <summary>
        /// The organisation picker's value. Setting it filters Projects down to the chosen
        /// organisation and keeps the selected project inside that filtered list.
        /// </summary>
        public Guid SelectedOrganisationId
        {
            get
            {
                return _selectedOrganisationId;
            }

            set
            {
                // Returns early on the same id, so no refilter or project reset happens when the
                // picker re-sends its current value.
                if (SelectedOrganisationId == value)
                    return;

                // Written first so the filter below and the name lookup see the new id.
                _selectedOrganisationId = value;

                //Projects get filtered
                FilteredProjects = Projects?.Where(o => o.ValueForVisible == value.ToString())?.ToList() is List<ControlLookup> filteredProjects ?
                    new ObservableCollection<ControlLookup>(filteredProjects) :
                    new ObservableCollection<ControlLookup>();

                //If the previously selected project is not in the list to select from
                if (FilteredProjects.Count > 0)
                {
                    // Ids are compared lower-cased on both sides. Example: org A owns P1 and P2
                    // and P3 (org B) is selected; switching to A finds no P3 in the list and
                    // selects P1. If A has no projects, the filtered list is empty and the old
                    // project stays selected. new Guid throws if the first Id is not a GUID
                    // string.
                    if (!FilteredProjects.Any(o => o.Id.ToLower() == SelectedProjectId.ToString().ToLower()))
                        SelectedProjectId = new Guid(FilteredProjects.First().Id);
                }
                // Null when Organisations is null or holds no entry with this id; the displayed
                // name then clears.
                SelectedOrganisationName = Organisations?.FirstOrDefault(o => o.Id.ToLower() == _selectedOrganisationId.ToString().ToLower())?.DisplayText;
                // Uses the filtered count, so an organisation with a single project hides the
                // project picker's choice even when Projects holds many.
                HasMultipleProjects = FilteredProjects.Count > 1;
                // Mirrors the id into the app-wide static so code outside this page model reads
                // the same organisation.
                App.SelectedOrganisationId = _selectedOrganisationId;

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The project picker's value. The new id is stored and announced at once; the veto by the
        /// current detail page runs later on the main thread.
        /// </summary>
        public Guid SelectedProjectId
        {
            get
            {
                return _selectedProjectId;
            }

            set
            {
                if (_selectedProjectId == value)
                    return;

                // Kept so the change can be rolled back if the current page refuses it.
                var previousVal = _selectedProjectId;

                _selectedProjectId = value;
                RaisePropertyChanged();


                Device.BeginInvokeOnMainThread(() =>
                {
                    // With CurrentAppConfigEnvironment.IsFord set, no page is asked and every
                    // project change stands.
                    if (Constants.CurrentAppConfigEnvironment.IsFord) return;

                    // Only a current page whose BindingContext implements IProjectSwitcher is
                    // asked; for any other page the change stands.
                    if (((ShellMasterDetailContainer)_shell).CurrentPage.BindingContext is IProjectSwitcher pmDataStore)
                    {
                        if (!pmDataStore.CanProjectBeSelected(value))
                        {
                            // Restores the earlier id and raises the change again so the bound
                            // picker snaps back. Until this runs, listeners have already seen the
                            // refused id.
                            _selectedProjectId = previousVal;
                            RaisePropertyChanged(nameof(SelectedProjectId));
                            return;
                        }
                    }

                });
            }
        }

        /// <summary>
        /// Loads the picker data. Projects must be set before SelectedOrganisationId because that
        /// setter filters Projects; each ControlLookup project carries its organisation id in
        /// ValueForVisible.
        /// </summary>
        public void SetProjects(List<ControlLookup> projects, Guid? selectedProjectId, List<ControlLookup> organisations)
        {
            Projects = new ObservableCollection<ControlLookup>(projects);
            Organisations = new ObservableCollection<ControlLookup>(organisations);
            HasMultipleProjects = projects.Count > 1;
            HasMultipleOrganisations = organisations.Count > 1;
            // The project picker shows only when there is more than one project overall.
            ShowProjects = projects.Count > 1;
            // A null argument leaves Guid.Empty in place; the fallback below only runs for an
            // explicit Guid.Empty, because a null Guid? does not compare equal to Guid.Empty.
            SelectedProjectId = selectedProjectId ?? Guid.Empty;

            // With an empty list, FirstOrDefault would be null, hence the count check.
            if (selectedProjectId == Guid.Empty && projects.Count > 0)
                SelectedProjectId = new Guid(projects.FirstOrDefault().Id);

            // The organisation comes from the project whose Id matches the passed-in id as a
            // lower-case Guid string; the match is exact and case-sensitive. No match yields
            // Guid.Empty.
            SelectedOrganisationId = new Guid(Projects.FirstOrDefault(o => o.Id == selectedProjectId?.ToString())?.ValueForVisible ?? Guid.Empty.ToString());

            // Assigned again because the organisation setter returns early when the id is
            // unchanged, which would otherwise skip its own App update.
            App.SelectedOrganisationId = SelectedOrganisationId;


        }

        private bool _reloadRequested = false;
        /// <summary>
        /// Cleared on Init so a freshly initialised menu does not carry an old reload request.
        /// </summary>
        public bool ReloadRequested
        {
            get => _reloadRequested;
            set
            {
                if (_reloadRequested == value)
                    return;

                _reloadRequested = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        List<Guid> loadedQuestionnaireDependants = new List<Guid>();
        #region Public Methods

        /// <summary>
        /// initData is null for a new patient or a CyvovanModelPerson for an existing one; any
        /// other type throws InvalidCastException at the cast below.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            ReloadRequested = false;

            // A resync request (Settings, or config changes on the server) runs the initial sync again.
            _sync.RegisterCustomSyncDownloadVisitor("InitialSync", ReinitialiseApp2);

            // These are += subscriptions on the provider, so each call to Init adds one more
            // handler.
            _videoCallProvider.OnRequestTextConsultation += (sender, args) =>
            {
                OnRequestTextConsultation();
            };

            // When the video call closes with a patient selected, every booking for that profile
            // is marked Completed with the leave time as a round-trip ("o") UTC string.
            _videoCallProvider.OnClose += (sender, args) =>
            {
                if (_selectedUser.SelectedPatientId != null)
                {
                    // The upsert runs through ExecuteOnUIThread, so the close event returns before
                    // the database write finishes.
                    ExecuteOnUIThread(async () =>
                    {
                        await _cyvovanRepo.AdvancedUpsert<Booking>(o => o.ProfileId == _selectedUser.SelectedPatientId
                            , (booking) =>
                        {
                            booking.BookingState = BookingStates.Completed;
                            booking.VideoPatientRoomLeftAtUTC = DateTime.UtcNow.ToString("o");

                            return Task.CompletedTask;
                        });
                    });
                }

            };
            if (initData == null)
            {
                IsNewPatient = true;
            }
            else
            {
                CyvovanModelPerson person = (CyvovanModelPerson)initData;

                // Stores the person's id as the selected patient for the pages opened from the
                // menu.
                if (person != null)
                    _selectedUser.SelectedPatientId = person.Id;

                IsNewPatient = false;
            }

            //PushNotification
            CrossFirebasePushNotification.Current.OnNotificationOpened += Current_OnNotificationOpened;

            // Each channel is unsubscribed before subscribing so a repeated Init does not register
            // the handler twice. All subscriptions use a string sender with a null source filter,
            // so a message from any sender is accepted.
            MessagingCenter.Instance.Unsubscribe<string, Tuple<Guid?, string>>("PatientSelectedMessage", "SelectedFamily");
            MessagingCenter.Instance.Subscribe<string, Tuple<Guid?, string>>("PatientSelectedMessage", "SelectedFamily", SelectedFamilys, null);

            MessagingCenter.Instance.Unsubscribe<string, Guid>("PatientSelectedMessage", "OpenPatientProfile");
            MessagingCenter.Instance.Subscribe<string, Guid>("PatientSelectedMessage", "OpenPatientProfile", OpenPatientProfile, null);

            MessagingCenter.Instance.Unsubscribe<string, Guid>("PatientSelectedMessage", "Selected");
            MessagingCenter.Instance.Subscribe<string, Guid>("PatientSelectedMessage", "Selected", SelectedPatient, null);

            MessagingCenter.Instance.Unsubscribe<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedScheduledBooking");
            // The scheduled-booking handler is awaited inside an async lambda because, unlike the
            // others, it returns a Task.
            MessagingCenter.Instance.Subscribe<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedScheduledBooking", async (sender, selectedConsultation) => await SelectedScheduledConsultation(selectedConsultation), null);

            MessagingCenter.Instance.Unsubscribe<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedConsultation");
            MessagingCenter.Instance.Subscribe<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedConsultation", SelectedConsultation, null);


            MessagingCenter.Instance.Unsubscribe<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedNonLinked");
            MessagingCenter.Instance.Subscribe<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedNonLinked", SelectedNonLinked, null);


            MessagingCenter.Instance.Unsubscribe<string, Tuple<Guid, Guid, Guid>>("PatientSelectedMessage", "SelectedWoundcareWound");
            MessagingCenter.Instance.Subscribe<string, Tuple<Guid, Guid, Guid>>("PatientSelectedMessage", "SelectedWoundcareWound", SelectedWoundcareWound, null);


            MessagingCenter.Instance.Unsubscribe<string, Tuple<Guid, Guid, Guid>>("PatientSelectedMessage", "SelectedProgress");
            MessagingCenter.Instance.Subscribe<string, Tuple<Guid, Guid, Guid>>("PatientSelectedMessage", "SelectedProgress", SelectedProgress, null);

            MessagingCenter.Instance.Unsubscribe<string, Guid>("PatientSelectedMessage", "RefreshPatient");
            MessagingCenter.Instance.Subscribe<string, Guid>("PatientSelectedMessage", "RefreshPatient", RefreshPatient, null);


            // Batch messages use their own channel names rather than "PatientSelectedMessage", so
            // they need matching names on the sending side.
            MessagingCenter.Instance.Unsubscribe<string, Guid>("ConsultationBatchTypeSelected", "SelectedBatchType");
            MessagingCenter.Instance.Subscribe<string, Guid>("ConsultationBatchTypeSelected", "SelectedBatchType", SelectedBatchType, null);

            MessagingCenter.Instance.Unsubscribe<string, Guid>("ConsultationBatchSelected", "SelectedBatch");
            MessagingCenter.Instance.Subscribe<string, Guid>("ConsultationBatchSelected", "SelectedBatch", SelectedBatch, null);


        }

        #region Message Handlers

        // The video call's chat button: opens the chat of the consultation in hand.
        private void OnRequestTextConsultation() => ExecuteOnUIThread(async () => await CoreMethods.PushPageModel<ConsultationThreadPageModel>(_selectedUser.ConsultationId ?? Guid.Empty));

        /// <summary>
        /// Queues the async action on the main thread and returns at once; the caller does not wait
        /// for it and does not see its exceptions.
        /// </summary>
        private void ExecuteOnUIThread(Func<Task> action) => Device.BeginInvokeOnMainThread(async () => await action());

        // The handlers subscribed in Init; each hands the message to the handler of the same shape.
        private void Current_OnNotificationOpened(object sender, FirebasePushNotificationResponseEventArgs p) => PatientSelectedTaskCompleted(sender, p);

        /// <summary>
        /// async void, so the sender cannot await the selection; Item1 is the optional patient id
        /// and Item2 the accompanying string.
        /// </summary>
        private async void SelectedFamilys(string s, Tuple<Guid?, string> dat) => await SelectPatientAsync(dat.Item1, dat.Item2);

        private void OpenPatientProfile(string s, Guid patientId) => PatientSelectedMessageOld(s, patientId);

        private void SelectedPatient(string s, Guid patientId) => PatientSelectedMessageOld(s, patientId);

        /// <summary>
        /// Completes synchronously; the Task return only fits the awaiting lambda registered in
        /// Init.
        /// </summary>
        private Task SelectedScheduledConsultation(SelectedConsultationModel dat)
        {
            OnPatientSelected("PatientSelectedMessage", dat);
            return Task.CompletedTask;
        }

        private void SelectedConsultation(string s, SelectedConsultationModel dat) => OnPatientSelected(s, dat);

        private void SelectedNonLinked(string s, SelectedConsultationModel dat) => GotoPatientProjectQuesList(s, dat);

        /// <summary>
        /// async void handler; Item1 to Item3 are passed whole to LoadMetaData.
        /// </summary>
        private async void SelectedWoundcareWound(string s, Tuple<Guid, Guid, Guid> dat) => await LoadMetaData(dat);

        private void SelectedProgress(string s, Tuple<Guid, Guid, Guid> dat) => GotoNewConsultation(s, dat);

        private void RefreshPatient(string s, Guid patientId) => PreviousConsultation(s, patientId);

        private void SelectedBatchType(string s, Guid batchTypeId) => GotoPatientConsultationList(s, batchTypeId);

        private void SelectedBatch(string s, Guid batchId) => GotoConsultationBatch(s, batchId);

        #endregion

        /// <summary>
        /// Offers a reload after new config arrives. With force false the user is asked first and a
        /// refusal leaves the app as it is; with force true the reload runs without asking.
        /// </summary>
        public async Task TriggerReloadAppPopup(bool force)
        {
            try
            {
                bool confirm = false;
                if (!force)
                    confirm = await UserDialogs.Instance.ConfirmAsync("New config has been downloaded. It is recommended to reload / restart the app", "Reload app recommended", "Reload");
                else confirm = true;

                #region restart

                // Each main-thread dispatch below runs in a later turn of the UI loop, so the app
                // is restarted and the sign-in page built before it becomes MainPage, and login
                // replays only after the shell has been emptied.
                if (confirm)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Resets the menu to its no-patient state before restart so the rebuilt UI
                        // does not show stale selections.
                        IsPatientSelected = false;
                        ShowProjects = true;

                        App.Restart(false);

                        ((ShellMasterDetailContainer)_shell).SetIsPresented(false);
                        // Resolves the sign-in page and its page model through FreshMvvm and wraps
                        // it in a navigation container named "Loading".
                        var loginPage = FreshPageModelResolver.ResolvePageModel<SignInPageModel>();
                        var loadingStack = new FreshNavigationContainer(loginPage, "Loading");

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            App.Current.MainPage = loadingStack;

                            ((ShellMasterDetailContainer)_shell).Pages.Clear();
                            ((ShellMasterDetailContainer)_shell).PageMetaData.Clear();

                            // The resolved page's BindingContext is its SignInPageModel;
                            // SuccessfullLoginAsync is called with a LoginResult(true, true) so
                            // the app reloads as if the user had just signed in, without showing
                            // the login form.
                            if ((loginPage as Page).BindingContext is SignInPageModel sign)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await sign.SuccessfullLoginAsync(false, new LoginResult(true, true), false);
                                });
                            }
                        });
                    });
                }

                #endregion
            }
            catch (Exception)
            {
                //ignored
            }
            finally
            {

            }
        }
        #endregion
    }
}
