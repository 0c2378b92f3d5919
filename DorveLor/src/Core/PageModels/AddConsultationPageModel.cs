/*
 * Drives the screen that creates a new consultation, or opens an existing one, for the selected
 * patient, and lets the user save it, finish its workflow, cancel it or open its chat. Init reads
 * an optional id/exams tuple and hides the medical aid field when an exclusion row says so.
 * ViewIsAppearing then loads consultation types, facilities and medical aids from the local SQLite
 * store, and either builds a new Consultation from the selected patient or loads the stored one.
 * The shared ISelectedUser carries the chosen patient, consultation id and read-only flag into
 * this model, and the save command writes the id back to it. The commands write through the
 * repository and queue SyncAction rows for background sync, and they hide shell pages whose
 * questionnaire category is not linked to the consultation type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Providers.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Repository;
using Repository.Models.ViewModels;
using SQLite;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// Most property setters return early on an equal value, so bindings are notified only of real
    /// changes. Several setters also copy the value onto Consultation, so the bound controls edit
    /// that record in place.
    /// </summary>
    public class AddConsultationPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Used through its interface, but also cast to ShellMasterDetailContainer for page
        /// metadata, the list source and the menu presentation calls. Those casts throw unless the
        /// injected instance is that concrete type.
        /// </summary>
        private IShellMasterDetailContainer _shell;
        private ICyvovanRepo _cyvovanRepo;
        private IRepoService<SQLiteAsyncConnection> _repo;
        private ICredentialService _cred;
        /// <summary>
        /// Shared selection state. It supplies the person, patient, consultation id, preset type,
        /// read-only flag and an in-memory Consultation, and it receives the consultation id after
        /// a save.
        /// </summary>
        private ISelectedUser _patientCreds;
        private IWebApiComms _webApi;

        private Guid? _consultationId;

        private Consultation _consultation;


        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }

        /// <summary>
        /// Declared async void, so the caller cannot await it. Everything after the first await
        /// runs without the caller waiting, and the caller never sees any exception raised there.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            // The as-cast gives null for any other type or for null init data, and that leaves
            // ConsultationId and OpenExams unchanged.
            var data = initData as Tuple<Guid, bool>;
            if (data != null)
            {
                ConsultationId = data.Item1;
                OpenExams = data.Item2;
            }

            // Looks for an exclusion row that marks the MedicalAidId field of
            // patientConsultationForm as excluded. Both sides are lowercased, so a row stored as
            // "PatientConsultationForm" also matches.
            var medicalAidExcluded = await _repo.Database.Table<ExcludedObjectModel>()
                .Where(o => o.ParentName != null && o.ParentName.ToLower() == "patientConsultationForm".ToLower() &&
                            o.Name.ToLower() == "MedicalAidId".ToLower() && o.Excluded)
                .ToListAsync();

            // ShowMedicalAid starts true, and this class only ever sets it to false, so one
            // matching row hides the medical aid field for the life of this model.
            if (medicalAidExcluded.Count > 0)
                ShowMedicalAid = false;

            // Re-evaluates whether Cancel is enabled, because Consultation may already be set by
            // the time this line runs.
            RaiseButtonStateChanged();
        }

        public AddConsultationPageModel(IShellMasterDetailContainer shell,
          ICyvovanRepo cyvovanRepo, IRepoService<SQLiteAsyncConnection> repo,
          ICredentialService cred, ISelectedUser patientCredentials,
          IWebApiComms webApi, ISyncDataProvider<SyncAction> sync
        )
        {
            _shell = shell;
            _cyvovanRepo = cyvovanRepo;
            _repo = repo;
            _patientCreds = patientCredentials;
            _cred = cred;
            _webApi = webApi;
            _sync = sync;

            // The first argument is the subscriber key, here a string literal and not this
            // instance. Any string sender that publishes "Loading" with a bool argument sets
            // MasterLoading.
            MessagingCenter.Instance.Subscribe<string, bool>("MasterLoading", "Loading", (o, i) => { MasterLoading = i; });
        }

        private ISyncDataProvider<SyncAction> _sync;

        /// <summary>
        /// The setter also raises a change for CancelConsultationCommand, so a bound button
        /// re-reads the command. The command's can-execute state itself is refreshed only through
        /// RaiseButtonStateChanged.
        /// </summary>
        public Consultation Consultation
        {
            get => _consultation;
            set
            {
                if (Equals(_consultation, value))
                    return;

                _consultation = value;
                RaisePropertyChanged(nameof(CancelConsultationCommand));
                RaisePropertyChanged(nameof(Consultation));
            }
        }

        public Guid? ConsultationId
        {
            get => _consultationId;
            set
            {
                if (Nullable.Equals(ConsultationId, value))
                    return;

                _consultationId = value;
                RaisePropertyChanged(nameof(ConsultationId));
            }
        }

        public bool OpenExams
        {
            get => _openExams;
            set
            {
                if (_openExams == value)
                    return;

                _openExams = value;
                RaisePropertyChanged(nameof(OpenExams));
            }
        }

        public bool MasterLoading
        {
            get => _masterLoading;
            set
            {
                if (_masterLoading == value)
                    return;

                _masterLoading = value;
                RaisePropertyChanged(nameof(MasterLoading));
            }
        }

        public bool ShowMedicalAid
        {
            get => _showMedicalAid;
            set
            {
                if (_showMedicalAid == value)
                    return;

                _showMedicalAid = value;
                RaisePropertyChanged(nameof(ShowMedicalAid));
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                    return;

                _isReadOnly = value;
                RaisePropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// A set writes the id onto Consultation, then shows the free-text medical aid name only
        /// when the chosen lookup's display text is "other", in any letter case.
        /// </summary>
        public Guid? SelectedMedicalAidId
        {
            get
            {
                return selectedMedicalAidId;
            }
            set
            {
                if (SelectedMedicalAidId == value)
                    return;

                selectedMedicalAidId = value;

                // Hidden first, so switching away from "other" hides the name field. Only the
                // check below can show it again.
                ShowMedicalAidName = false;
                if (Consultation != null)
                    Consultation.MedicalAidId = value;

                if (Consultation != null && Consultation.MedicalAidId != null && Consultation.MedicalAidId != Guid.Empty)
                {
                    // Lookup ids are strings, so the Guid is compared through lowercased ToString;
                    // a Guid stored as uppercase text still matches. Here value equals the
                    // MedicalAidId that was just checked as non-null.
                    var other = MedicalAids.FirstOrDefault(o => o.Id.ToLower() == value.ToString()
                        .ToLower());
                    if (other != null)
                    {
                        if (other.DisplayText.ToLower() == "other")
                            ShowMedicalAidName = true;
                    }
                }
                RaisePropertyChanged(nameof(SelectedMedicalAidId));
            }
        }

        public bool ShowMedicalAidDropdown
        {
            get => _showMedicalAidDropdown;
            set
            {
                if (_showMedicalAidDropdown == value)
                    return;
                _showMedicalAidDropdown = value;
                RaisePropertyChanged(nameof(ShowMedicalAidDropdown));
            }
        }

        /// <summary>
        /// Public field behind SelectedConsultationTypeId. Writing to it directly skips both the
        /// change notice and the copy onto Consultation.
        /// </summary>
        public Guid _selectedConsultationTypeId;
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string ButtonTitle
        {
            get => _buttonTitle;
            set
            {
                if (string.Equals(_buttonTitle, value, StringComparison.Ordinal))
                    return;

                _buttonTitle = value;
                RaisePropertyChanged(nameof(ButtonTitle));
            }
        }

        /// <summary>
        /// Runs on every appearance, so the lookups are reloaded each time. While the selection
        /// holds no consultation id, each appearance also builds a fresh Consultation with a new
        /// Id; this stops once the save command stores an id.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Only consultation types linked to the selected project are offered. The linked ids
            // are collected first because the second query filters on them with Contains.
            var appConsultationTypes = (await _repo.Database.Table<AppConsultationType>().Where(o => o.AppId == App.SelectedProjectId).ToListAsync())
                .Select(o => o.ConsultationTypeId).ToList();

            ConsultationTypes = (await _repo.Database.Table<ConsultationType>().Where(o => appConsultationTypes.Contains(o.Id)).ToListAsync())
                .Select(o => new ControlLookup(o.Id.ToString(), o.Name))
                .ToList();

            // Facilities are loaded with no filter. Whether any exist decides both ShowFacility
            // and whether the create prompt below can appear.
            Facilities = (await _repo.Database.Table<Facility>()
                .ToListAsync()).Select(o => new ControlLookup(o.Id.ToString(), o.Name)).ToList();

            ShowFacility = Facilities.Count > 0;

            // Medical aids are lookup values from the medical aid group of the current project,
            // ordered by Sequence. Each value's LookupId becomes the id that SelectedMedicalAidId
            // is matched against.
            var medicalAids = (await _repo.Database.Table<LookupValue>()
                .Where(z => z.ProjectId == App.SelectedProjectId &&
                            z.LookupValueGroupId == Repository.Constants.LookupValueGroupTypes.PERSON_MEDIAL_AIDS).ToListAsync())
                .OrderBy(o => o.Sequence)
                .Select(o => new ControlLookup(o.LookupId.ToString(), o.Name)).ToList();

            MedicalAids = medicalAids;

            ShowMedicalAidDropdown = MedicalAids.Count > 0;

            // The selection's id replaces any id that Init took from its init data.
            ConsultationId = _patientCreds.ConsultationId;
            IsReadOnly = _patientCreds.ConsultationReadOnly;

            if (ConsultationId == null ||  ConsultationId == Guid.Empty)
            {
                // This is required when adding a Consultation via Profile Screen.
                // We need the Consultation Creation screen to be agnostic of 
                // who the target patient is.                
                var patient = await _repo.Database.FindWithChildrenAsync<Patient>(_patientCreds.SelectedPersonId);
                // The patient's newest medical aid entry, by Datestamp, prefills the new
                // consultation. A missing patient or an empty list leaves nav null, and then every
                // medical aid field stays null.
                var nav = patient?.MedicalAids.OrderByDescending(o => o.Datestamp).FirstOrDefault();
                SelectedMedicalAidId = nav?.MedicalAidId;

                // PatientId falls back to Guid.Empty. The type falls back to the first offered
                // type, or to Guid.Empty when none is offered. PractitionerId is the current user
                // only when a Person row marks that user as a practitioner; otherwise it is null.
                Consultation = new Consultation
                {
                    Id = Guid.NewGuid(),
                    Datestamp = DateTime.Now,
                    ConsultationDate = DateTime.Now,
                    PatientId = _patientCreds.SelectedPatientId ?? Guid.Empty,
                    ConsultationTypeId = _patientCreds.ConsultationTypeId ??
                                          new Guid((ConsultationTypes.FirstOrDefault()?.Id) ?? Guid.Empty.ToString()),
                    PractitionerId = (await _repo.Database.Table<Person>()
                                          .Where(o => o.Id == _cred.UserId && o.IsPractitioner == true).CountAsync()) <= 0 ? null : (Guid?)_cred.UserId,
                    MedicalAidDependantCode = nav?.MedicalAidDependantCode,
                    MedicalAidId = nav?.MedicalAidId,
                    MedicalAidName = nav?.MedicalAidName,
                    MedicalAidNumber = nav?.MedicalAidNumber,
                    MedicalAidOptionCode = nav?.MedicalAidOptionCode,
                    MobileAppProjectId = Constants.Config.ProjectId,
                    RequestedById = _cred.UserId,
                };

                // The backing field is cleared first so the setter's equality check cannot skip
                // the call. When nav was found, SelectedMedicalAidId already equals the new
                // MedicalAidId, and without this reset the "other" name check would never run
                // against the new Consultation.
                selectedMedicalAidId = null;
                SelectedMedicalAidId = Consultation.MedicalAidId;
                // ConsultationId now holds the new, unsaved id. The save command later copies it
                // into the shared selection.
                ConsultationId = Consultation?.Id;
                Title = "New Consultation";
                ButtonTitle = "Create";

                ((ShellMasterDetailContainer)_shell).SetIsPresented(false);

                // Only prompt to confirm if there is only one Consultation Type and the Medical Aid is disabled. Otherwise we wait for the user to press create.
                if ((!ShowMedicalAid && Facilities.Count == 0) && (ConsultationTypes.Count == 1 || _patientCreds.ConsultationTypeId != null))
                {
                    // The prompt also needs no facilities, and it accepts a type preset by the
                    // selection in place of a single offered type. Confirming runs the save
                    // command directly.
                    var response = await UserDialogs.Instance.ConfirmAsync("Are you sure you would like to create a consultation?", "Create Consultation", "Create", "Cancel");
                    if (response)
                        SaveConsultationCommand.Execute(null);
                }
            }
            else
            {
                // A consultation not stored yet is the one the selection keeps in memory.
                Consultation = await _repo.Database.Table<Consultation>().FirstOrDefaultAsync(o => o.Id == ConsultationId) ?? _patientCreds.Consultation;
                // Sets the medical aid picker and the "other" name field from the loaded record.
                SelectedMedicalAidId = Consultation.MedicalAidId;
                // Without a type it takes the first offered one (as below) before its type's pages are chosen.
                if (Consultation.ConsultationTypeId == null && ConsultationTypes.Count > 0)
                    Consultation.ConsultationTypeId = new Guid(ConsultationTypes.FirstOrDefault()?.Id);
                // Any shell page tied to a category outside this type's set is hidden, and pages
                // with no category are left alone. This class only hides pages and never shows
                // them again.
                var cats = await _repo.Database.Table<ConsultationTypeQuestionnaireCategory>().Where(o=>o.ConsultationTypeId==Consultation.ConsultationTypeId).ToListAsync();

                var questionnaireCategoryIds = cats.Select(o => o.QuestionnaireCategoryId)
                    .ToList();

                var toHide = ((ShellMasterDetailContainer)_shell).PageMetaData.Where(o =>
                    o.QuestionnaireCategoryId.HasValue && !questionnaireCategoryIds.Contains(o.QuestionnaireCategoryId.Value));

                foreach (var hide in toHide)
                {
                    hide.IsVisible = false;
                }

                ((ShellMasterDetailContainer)_shell).RefreshListSource();

                // Both branches replace the default ButtonTitle of "Save", with "Create" for a new
                // record and "Update" here.
                Title = "Existing Consultation";
                ButtonTitle = "Update";
            }

            // Guid.Empty means no type is set. The fallback picks the first offered type and,
            // through the setter, copies it onto Consultation.
            SelectedConsultationTypeId = Consultation.ConsultationTypeId ?? Guid.Empty;

            if (SelectedConsultationTypeId == Guid.Empty && ConsultationTypes.Count > 0)
                SelectedConsultationTypeId = new Guid(ConsultationTypes.FirstOrDefault()?.Id);

            // Consultation is set by now, so Cancel's enabled state follows its WorkFlowId.
            RaiseButtonStateChanged();
        }

        /// <summary>
        /// The change notice is raised before the value is copied onto Consultation, and the copy
        /// is skipped while no Consultation is loaded.
        /// </summary>
        public Guid SelectedConsultationTypeId
        {
            get
            {
                return _selectedConsultationTypeId;
            }
            set
            {
                if (_selectedConsultationTypeId == value)
                    return;
                _selectedConsultationTypeId = value;
                RaisePropertyChanged(nameof(SelectedConsultationTypeId));

                if (Consultation != null) Consultation.ConsultationTypeId = value;
            }
        }

        /// <summary>
        /// Equals on a List compares references, so assigning a new list always notifies, even when
        /// its items are the same.
        /// </summary>
        public List<ControlLookup> ConsultationTypes
        {
            get => _consultationTypes;
            set
            {
                if (Equals(ConsultationTypes, value))
                    return;

                _consultationTypes = value;
                RaisePropertyChanged(nameof(ConsultationTypes));
            }
        }

        public List<ControlLookup> MedicalAids
        {
            get => _medicalAids;
            set
            {
                if (Equals(MedicalAids, value))
                    return;
                _medicalAids = value;
                RaisePropertyChanged(nameof(MedicalAids));
            }
        }

        public List<ControlLookup> Facilities
        {
            get => _facilities;
            set
            {
                if (Equals(Facilities, value))
                    return;
                _facilities = value;
                RaisePropertyChanged(nameof(Facilities));
            }
        }

        public bool ShowMedicalAidName
        {
            get => _showMedicalAidName;
            set
            {
                if (_showMedicalAidName == value)
                    return;
                _showMedicalAidName = value;
                RaisePropertyChanged(nameof(ShowMedicalAidName));
            }
        }

        public bool ShowFacility
        {
            get => _showFacility;
            set
            {
                if (_showFacility == value)
                    return;
                _showFacility = value;
                RaisePropertyChanged(nameof(ShowFacility));
            }
        }

        private ICommand _updateWorkflowCommand;

        /// <summary>
        /// Saves the consultation and queues a server create request when the record has no server
        /// copy yet. It then queues the related data and a status change to workflow 8, and stores
        /// WorkFlowId 8 locally. The command is created once and cached.
        /// </summary>
        public ICommand UpdateWorkflowCommand =>
            _updateWorkflowCommand ?? (_updateWorkflowCommand = new Command(async () =>
            {
                await _repo.InsertOrUpdate(Consultation);

                // A record that is already server-created skips the create request and goes
                // straight to the related-data sync.
                if (!Consultation.ServerCreated)
                {
                    await _repo.InsertOrUpdate(new SyncAction
                    {
                        CustomSyncType = Constants.CustomSyncActions.RequestConsultation,
                        AffectedId = Consultation.Id,
                        FromBroker = false,
                        Id = Guid.NewGuid(),
                    });
                }

                await _repo.AddSyncOption(Consultation, false, Constants.CustomSyncActions.ConsultationRelated);
                _repo.TriggerBackgroundSync();

                // The target status travels as the string "8" in ExtraData, with Priority 2.
                await _repo.Insert(new SyncAction
                {
                    CustomSyncType = Constants.CustomSyncActions.UpdateWorkFlowStatus,
                    AffectedId = Consultation.Id,
                    ExtraData = 8.ToString(),
                    FromBroker = false,
                    Priority = 2
                });
                _repo.TriggerBackgroundSync();
                // The local record takes the same value only after the sync action has been
                // queued, and it is then saved again.
                Consultation.WorkFlowId = 8;

                await _repo.InsertOrUpdate(Consultation);
                // After the toast, a user who holds the consultation-manage permission gets an
                // "UnSelected" message. Every other user is sent to the Profile page through the
                // shell resolved from the container.
                UserDialogs.Instance.Toast("Consultation has been completed");

                // The permission table is counted for a matching row for the current user.
                if (await _repo.Database.Table<UserPermission>().Where(o => o.Name == "CYVOVANPatientConsultationsManage" && o.UserId == _cred.UserId).CountAsync() > 0)
                {
                    // user is patient so unselect screen.
                    MessagingCenter.Instance.Send(
                        "PatientSelectedMessage", "UnSelected");
                }
                else
                {
                    ((IShellMasterDetailContainer)FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve(typeof(IShellMasterDetailContainer))).ExternalNavigateTo("Profile");
                }
            }));

        /// <summary>
        /// Stamps the app id, picks the workflow from the type's first category and saves, then
        /// records the id in the shared selection. After that it hides pages outside the type's
        /// categories, announces the selected consultation and opens the shell menu.
        /// </summary>
        public ICommand SaveConsultationCommand =>
            _saveConsultationCommand ?? (_saveConsultationCommand = new Command(async () =>
            {
                // App.SelectedProjectId must have a value, because reading .Value on a null Guid?
                // throws InvalidOperationException.
                Consultation.AppId = App.SelectedProjectId.Value;
                // Only the first category linked to the type decides the workflow. A type with no
                // category gives null here and the category lookup is skipped.
                var consCat = await _repo.Database.Table<ConsultationTypeQuestionnaireCategory>().FirstOrDefaultAsync(o => o.ConsultationTypeId == Consultation.ConsultationTypeId);
                var cat = consCat == null ? null : await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.QuestionnaireCategory>().FirstOrDefaultAsync(o => o.Id == consCat.QuestionnaireCategoryId);
                // For example, a type whose first linked category has TypeId 3 saves with
                // WorkFlowId 23. Any other category, or no category at all, keeps the existing
                // value.
                if (cat?.TypeId == 3)
                    Consultation.WorkFlowId = 23;
                await _repo.InsertOrUpdate(Consultation, true, true);

                // Once this id is stored, later appearances load this record instead of building a
                // new one.
                _patientCreds.ConsultationId = Consultation.Id;
                ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.Profile, setSource: true);
                // Hide tab pages that are not part of the ConsultationType
                var cats = await _repo.Database.Table<ConsultationTypeQuestionnaireCategory>().Where(o => o.ConsultationTypeId == Consultation.ConsultationTypeId).ToListAsync();

                var questionnaireCategoryIds = cats.Select(o => o.QuestionnaireCategoryId)
                    .ToList();


                // Same category filter that ViewIsAppearing applies to existing consultations, run
                // here after the Profile list source has been set.
                var toHide = ((ShellMasterDetailContainer)_shell).PageMetaData.Where(o =>
                    o.QuestionnaireCategoryId.HasValue && !questionnaireCategoryIds.Contains(o.QuestionnaireCategoryId.Value));

                foreach (var hide in toHide)
                {
                    hide.IsVisible = false;
                }

                // The message carries the person, consultation and type ids so listeners can
                // switch to this consultation. The last argument is null.
                MessagingCenter.Instance.Send<string, SelectedConsultationModel>(
                    "PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(_patientCreds.SelectedPersonId, Consultation.Id, Consultation.ConsultationTypeId, null));

                UserDialogs.Instance.Toast("Consultation Saved");

                ((ShellMasterDetailContainer)_shell).SetIsPresented(true);
            }));

        /// <summary>
        /// Enabled only while WorkFlowId is 0. It sets workflow 9 locally and queues a status sync
        /// only for server-created records; a local-only record gets no sync action.
        /// </summary>
        public ICommand CancelConsultationCommand =>
            _cancelConsultationCommand ?? (_cancelConsultationCommand = new Command(async () =>
            {
                Consultation.WorkFlowId = 9;
                await _repo.InsertOrUpdate(Consultation);

                if (Consultation.ServerCreated)
                {
                    await _repo.InsertOrUpdate(new SyncAction
                    {
                        AffectedId = Consultation.Id,
                        CustomSyncType = Constants.CustomSyncActions.UpdateWorkFlowStatus,
                        ExtraData = 9.ToString()
                    });
                    _repo.TriggerBackgroundSync();
                }
                UserDialogs.Instance.Toast("Consultation has been cancelled");

                ((IShellMasterDetailContainer)FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve(typeof(IShellMasterDetailContainer))).ExternalNavigateTo("Profile");
            }, () => Consultation?.WorkFlowId == 0));

        /// <summary>
        /// The property returns a new Command on every read. It pushes the thread page with the
        /// consultation id as init data, so Consultation must be loaded before it runs.
        /// </summary>
        public ICommand ChatCommand => new Command(async () =>
        {
            await CoreMethods.PushPageModel<ConsultationThreadPageModel>(Consultation.Id);
        }, () => true);


        private bool _openExams;
        private bool _masterLoading;
        /// <summary>
        /// Starts true, so the medical aid field shows unless Init finds an exclusion row.
        /// </summary>
        private bool _showMedicalAid = true;
        private bool _isReadOnly;
        private Guid? selectedMedicalAidId;
        private bool _showMedicalAidDropdown;
        /// <summary>
        /// Both branches of ViewIsAppearing replace these title defaults.
        /// </summary>
        private string _title = "New Consultation";
        private string _buttonTitle = "Save";
        private List<ControlLookup> _consultationTypes = new List<ControlLookup>();
        private List<ControlLookup> _medicalAids = new List<ControlLookup>();
        private List<ControlLookup> _facilities = new List<ControlLookup>();
        private bool _showMedicalAidName;
        private bool _showFacility;
        private ICommand _saveConsultationCommand;
        private ICommand _cancelConsultationCommand;

        /// <summary>
        /// The refresh is sent to the main thread so bound controls update on the UI thread,
        /// whichever thread the caller resumed on. The cast works because CancelConsultationCommand
        /// is built as a Command.
        /// </summary>
        private void RaiseButtonStateChanged()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ((Command)CancelConsultationCommand).ChangeCanExecute();
            });
        }
    }
}
