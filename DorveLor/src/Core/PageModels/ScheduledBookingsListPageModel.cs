/*
 * Lists booked scheduled bookings for the selected project from today on, optionally narrowed by
 * facility and search text, and turns a tapped booking into a patient and consultation to open.
 * When the view appears, it subscribes to sync progress, loads the list through GetPatients,
 * clears the selected user's patient and consultation state, and builds the facility filter on a
 * background task. RefreshData stores and runs a sync action for the selected date and then
 * reloads the list; a successful "ScheduledBooking" sync also reloads it. Every reload replaces
 * Patients, recomputes NoItems and raises DataLoaded. Selecting a booking follows one of three
 * background paths and ends with a "PatientSelectedMessage" message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using FreshMvvm;
using Torretec.Common;
using Torretec.Common.MessagingCenterMessages;
using Torretec.Common.Models;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Repository.Models;
using Repository.Models.ViewModels;
using SQLite;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Consultation = CYVOVAN.Core.Models.Mobile.Consultation;
using ConsultationType = CYVOVAN.Core.Models.Mobile.ConsultationType;
using ContactDetail = CYVOVAN.Core.Models.Mobile.ContactDetail;
using Patient = CYVOVAN.Core.Models.Mobile.Patient;
using Person = CYVOVAN.Core.Models.Mobile.Person;
using ScheduledBooking = CYVOVAN.Core.Models.Mobile.ScheduledBooking;
using Task = System.Threading.Tasks.Task;

namespace DorveLor.Core.PageModels
{
/// <summary>
/// Bindable state for the bookings page; most setters compare with the current value and raise
/// PropertyChanged only on a change.
/// </summary>
public class ScheduledBookingsListPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Dependencies come from the constructor; _repo supplies both the SQLite connection used
        /// for queries and the insert/update helpers used when a booking is selected.
        /// </summary>
        private readonly IRepoService<SQLiteAsyncConnection> _repo;
        private readonly ICredentialService _creds;
        private readonly IWebApiComms _webApi;
        private readonly DorveLor.Providers.Interfaces.ISelectedUser _selectedUser;
        /// <summary>
        /// Used both to run sync actions and as the source of OnSuccessProcess, which triggers a
        /// reload.
        /// </summary>
        private readonly ISyncDataProvider<SyncAction> _sync;

        /// <summary>
        /// Raised with null event args right after each replacement of Patients: on sync success,
        /// on appearing, after a refresh and after a search.
        /// </summary>
        public event EventHandler DataLoaded;

        public ScheduledBookingsListPageModel(IRepoService<SQLiteAsyncConnection> repo, ICredentialService creds, IWebApiComms webApi, DorveLor.Providers.Interfaces.ISelectedUser selectedUser, ISyncDataProvider<SyncAction> sync)
        {
            _repo = repo;
            _creds = creds;
            _webApi = webApi;
            _selectedUser = selectedUser;
            _sync = sync;
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Detaching before attaching keeps exactly one handler on the sync provider if Init
            // runs more than once on the same instance.
            _sync.OnSuccessProcess -= _sync_OnSuccessProcess;
            _sync.OnSuccessProcess += _sync_OnSuccessProcess;
        }

        private bool _showFacilityFilter;

        /// <summary>
        /// Set to true only when Practices holds more than one entry, that is, at least one
        /// facility besides the "All Facilities" entry.
        /// </summary>
        public bool ShowFacilityFilter
        {
            get { return _showFacilityFilter; }
            set
            {
                if (_showFacilityFilter == value) return;
                _showFacilityFilter = value;
                RaisePropertyChanged(nameof(ShowFacilityFilter));
            }
        }

        private ObservableCollection<Lookup> _practices;

        /// <summary>
        /// Filled on the background task in ViewIsAppearing. Its first entry, when present, is "All
        /// Facilities" with Guid.Empty.
        /// </summary>
        public ObservableCollection<Lookup> Practices
        {
            get { return _practices; }
            set
            {
                if (Equals(Practices, value)) return;
                _practices = value;
                RaisePropertyChanged(nameof(Practices));
            }
        }

        private Guid? _selectedPracticeId ;

        /// <summary>
        /// Null or Guid.Empty means no facility filter in GetPatients.
        /// </summary>
        public Guid? SelectedPracticeId
        {
            get { return _selectedPracticeId; }
            set
            {
                if (SelectedPracticeId == value) return;
                // The field is assigned before the search command runs, so GetPatients inside it
                // already filters by the new facility. The empty text makes Search match every
                // booking, so the list shows all bookings for that facility and ignores what is
                // typed in the search bar.
                _selectedPracticeId = value;
                SearchBarTextChangedCommand.Execute(new TextChangedEventArgs("", ""));
                RaisePropertyChanged(nameof(SelectedPracticeId));
            }
        }

        /// <summary>
        /// Reacts only to sync results of type "ScheduledBooking". The reload is marshalled to the
        /// main thread because Patients and NoItems are bound to the view.
        /// </summary>
        private async void _sync_OnSuccessProcess(object sender, ISuccessProcessParams e)
        {
            if (e.Type != "ScheduledBooking") return;
            Device.BeginInvokeOnMainThread(async () =>
            {
                Patients = new ObservableCollection<ScheduledBooking>(await GetPatients());
                NoItems = Patients.Count == 0;
                DataLoaded?.Invoke(this, null);
            });
        }

        /// <summary>
        /// Order on each appearance: hook up progress updates, load the list, clear the selection
        /// state, then start the facility filter load without awaiting it, so the list can show
        /// before the filter does.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // Subscriber key SyncDataServiceMessage, message "Trigger". Unsubscribing first keeps
            // a single handler when the view appears repeatedly.
            MessagingCenter.Unsubscribe<string, SyncActionProgress>(
                MessagingCenterMessages.SyncDataServiceMessage, "Trigger");
            MessagingCenter.Subscribe<string, SyncActionProgress>(
                MessagingCenterMessages.SyncDataServiceMessage, "Trigger",
                (o, progress) =>
                {
                    // Skips progress when no sync is running, the total is zero, or the current
                    // count has passed the total.
                    if (progress.SyncInProgress && progress.TotalCount > 0 &&
                        progress.CurrentCount <= progress.TotalCount)
                    {
                        // Dividing by TotalCount + 1 keeps the value below 100. For example, 3 of
                        // 3 gives 3 / 4 * 100 = 75, and 0 of 5 gives 0.
                        var perc = (progress.CurrentCount / ((double) progress.TotalCount + 1)) * 100;

                        // The check runs on the sync thread against the last shown value, so the
                        // displayed percentage only moves upward.
                        if (perc > UploadPerc)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UploadPerc = (int)Math.Round(perc, 0);
                                UploadProgress = string.Format("{0}% complete", UploadPerc);
                            });
                        }
                    }
                });

            base.ViewIsAppearing(sender, e);
            Patients = new ObservableCollection<ScheduledBooking>(await GetPatients());
            NoItems = Patients.Count == 0;
            DataLoaded?.Invoke(this, null);
            
            // Clears the patient and consultation chosen on a previous visit, then broadcasts
            // Guid.Empty under "RefreshPatientViews".
            _selectedUser.ConsultationBatchId = null;
            _selectedUser.ConsultationId = null;
            _selectedUser.SelectedPatientId = null;
            MessagingCenter.Instance.Send("PatientSelectedMessage", "RefreshPatientViews",
                Guid.Empty);

            Task.Factory.StartNew(async () =>
            {
                // Facilities count as linked when a FacilityProject row ties them to
                // App.SelectedProjectId.
                var facilityProjects = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.FacilityProject>()
                    .Where(o => o.ProjectId == App.SelectedProjectId).ToListAsync();
                var facilitiesLinkedToProject = facilityProjects.Select(o => o.FacilityId).ToList();
                
                var practices = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Facility>()
                    .Where(o => facilitiesLinkedToProject.Contains(o.Id)).ToListAsync()).Select(o =>
                    new Lookup(o.Id, o.Name))
                    .ToList();
                // With no linked facilities, Practices ends up empty, the filter is hidden and
                // SelectedPracticeId is left as it was.
                if (practices.Count > 0)
                {
                    practices.Insert(0, new Lookup(Guid.Empty, "All Facilities"));
                    // Selecting the "All Facilities" entry goes through the setter and reloads the
                    // list. The comparison avoids a second reload when it is already selected.
                    if (SelectedPracticeId != practices.First().Id)
                        SelectedPracticeId = practices.First().Id;
                }
                Practices = new ObservableCollection<Lookup>(practices);
                ShowFacilityFilter = Practices.Count > 1;
            });
        }

        private bool _refreshing;

        /// <summary>
        /// Cleared together with GettingThingsReady when a RefreshData run finishes.
        /// </summary>
        public bool Refreshing
        {
            get { return _refreshing; }
            set
            {
                if (_refreshing == value) return;
                _refreshing = value;
                RaisePropertyChanged(nameof(Refreshing));
            }
        }

        /// <summary>
        /// Shows the busy flag at once; the sync and the reload run on a background task, so this
        /// method returns before either finishes.
        /// </summary>
        public void RefreshData()
        {
            GettingThingsReady = true;
            Task.Factory.StartNew(async () =>
            {
                // A broker sync for the current user, using the ScheduledBookingInitial custom
                // type and priority 2.
                var sync = new SyncAction
                {
                    FromBroker = true,
                    CustomSyncType = DorveLor.Bootstrap.Constants.Constants.CustomSyncActions.ScheduledBookingInitial,
                    AffectedId = _creds.UserId,
                    // The dates its visitor reads: the list's day, in the booking control's 15-minute slots.
                    AdditionalData = new Dictionary<string, object> { { "FromDate", SelectedDate }, { "ToDate", SelectedDate }, { "Duration", 15 } },
                    Priority = 2,
                    FriendlyName = "Scheduled Bookings"
                };
                // The action is stored before it is handed to SyncData. A failure in either call
                // is only written to debug output, so the reload below still runs.
                try
                {
                    await _repo.Insert(sync);

                    await _sync.SyncData(new List<SyncAction>() { sync });
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex);
                }

                // The list is rebuilt and both busy flags are cleared only after SyncData has
                // finished or failed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Patients = new ObservableCollection<ScheduledBooking>(await GetPatients());
                    NoItems = Patients.Count == 0;
                    DataLoaded?.Invoke(this, null);
                    GettingThingsReady = false;
                    Refreshing = false;
                });
                // Shown as soon as the reload is queued on the main thread, without waiting for
                // it, and also after a failed sync.
                UserDialogs.Instance.Toast("Data Refreshed");
            });
        }

        /// <summary>
        /// A new Command is built on each read of this property, unlike the lazily cached commands
        /// below.
        /// </summary>
        public Command RefreshCommand => new Command(() =>
        {
            RefreshData();
        });

        /// <summary>
        /// The default sort is ascending StartTime, the same primary order GetPatients returns. The
        /// property names refer to ScheduledBooking properties read by the list view.
        /// </summary>
        private ObservableCollection<SortDescriptorBase> sortDescriptors =
            new ObservableCollection<SortDescriptorBase>
            {
                new PropertySortDescriptor
                {
                    PropertyName = "StartTime",
                    SortOrder = Telerik.XamarinForms.Common.SortOrder.Ascending
                },
            };

        /// <summary>
        /// Gets or sets a collection of the SortDescriptors of the ListView
        /// </summary>
        public ObservableCollection<SortDescriptorBase> SortDescriptors
        {
            get
            {
                return this.sortDescriptors;
            }

            set
            {
                // Reference comparison: assigning the same collection instance raises nothing.
                if (this.sortDescriptors != value)
                {
                    this.sortDescriptors = value;
                    this.RaisePropertyChanged(nameof(SortDescriptors));
                }
            }
        }

        
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }

        /// <summary>
        /// Defaults to the date at construction. In this class it only feeds the FromDate and
        /// ToDate of RefreshData; GetPatients filters on the current date instead.
        /// </summary>
        private DateTime _selectedDate = DateTime.Now.Date ;

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                if (DateTime.Equals(_selectedDate, value)) return;
                _selectedDate = value;
                RaisePropertyChanged(nameof(SelectedDate));
            }
        }


        private string _searchText;

        /// <summary>
        /// Also raises a change for SearchCommand. The list filtering uses the text from the search
        /// bar's TextChangedEventArgs, not this property.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;
                _searchText = value;
                RaisePropertyChanged(nameof(SearchCommand));
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        private ObservableCollection<ScheduledBooking> _patients;

        /// <summary>
        /// Always replaced with a new collection rather than edited in place, so a bound view gets
        /// one PropertyChanged per reload.
        /// </summary>
        public ObservableCollection<ScheduledBooking> Patients
        {
            get { return _patients; }
            set
            {
                if (Equals(Patients, value)) return;
                _patients = value;
                RaisePropertyChanged(nameof(Patients));
            }
        }

        private ScheduledBooking _selectedPatient;

        /// <summary>
        /// A non-null booking starts one of three background flows, chosen by whether it has a
        /// PartyId and a ConsultationId. PropertyChanged is raised at once, without waiting for the
        /// flow; a null selection only raises the change.
        /// </summary>
        public ScheduledBooking SelectedPatient
        {
            get { return _selectedPatient; }
            set
            {
                if (Equals(_selectedPatient, value)) return;
                _selectedPatient = value;

                if (value != null)
                {
                    // No PartyId: a Patient is created from the booking's own details before a
                    // consultation can be opened for it.
                    if (!value.PartyId.HasValue)
                    {
                        Task.Run(async () =>
                        {
                            // This one id is shared by the patient, the contact detail's PersonId,
                            // the booking's PartyId, the selected user and the pending
                            // consultation.
                            var newPatientId = Guid.NewGuid();
                            var newPerson = new Patient()
                            {
                                Id = newPatientId,
                                ChangedBy = _creds.UserId,
                                Status = 1,
                                Datestamp = DateTime.Now,
                                ProjectId = App.SelectedProjectId,
                                AppId = App.SelectedProjectId,
                                ProfileUsedToDownload = _creds.UserId,
                                ContactNumber = value.ContactNumber,
                                DOB = value.DOB,
                                FirstName = value.FirstName,
                                LastName = value.LastName,
                                IdentificationNo = value.IdentificationNo,
                                MobileNumber = value.ContactNumber,
                                AutoGenerated = true
                            };

                            // The SAId identification type is set only when the booking carries an
                            // identification number.
                            if (value.IdentificationNo != null)
                                newPerson.IdentificationTypeId = Repository.Constants.IdentificationTypes.SAId;

                            // The cell contact is saved before the patient, already pointing at
                            // the new patient id.
                            if (value.ContactNumber != null)
                            {
                                //create a new contact
                                var newCell = new ContactDetail()
                                {
                                    Id = Guid.NewGuid(),
                                    ContactDetailTypeId = Repository.Constants.ContactDetailTypes.Cell,
                                    ContactNo = value.ContactNumber,
                                    PersonId = newPatientId,
                                    Status = 1
                                };
                                await _repo.InsertOrUpdate(newCell, false);
                            }

                            // Once the patient is saved, the booking is linked to it and given
                            // status 2. A later selection of the same booking then skips this
                            // branch because PartyId has a value.
                            await _repo.InsertOrUpdateWithChildrenAsync(newPerson);
                            value.PartyId = newPatientId;
                            value.Status = 2;
                            await _repo.InsertOrUpdate(value);

                            // Starts a background sync after the patient, contact and booking
                            // writes.
                            _repo.TriggerBackgroundSync();

                            _selectedUser.SelectedPatientId = newPatientId;

                            // The consultation is built in memory only. It reaches the profile
                            // page through PendingConsultationToOpen and is not written to the
                            // repository here.
                            var consultation = new Consultation()
                            {
                                Id = Guid.NewGuid(),
                                Datestamp = DateTime.Now,
                                ConsultationDate = DateTime.Now,
                                PatientId = newPatientId,
                                ConsultationTypeId = value.ConsultationTypeId, //fill consultationtype
                                PractitionerId = (await _repo.Database.Table<Person>().Where(o => o.Id == _creds.UserId && o.IsPractitioner == true).CountAsync()) > 0 ? (Guid?)_creds.UserId : null,//chance that the person is a practitioner
                                MobileAppProjectId = DorveLor.Bootstrap.Constants.Constants.Config.ProjectId,
                                RequestedById = _creds.UserId,
                                WorkFlowId = 0
                            };
                            consultation.AppId = (Guid)App.SelectedProjectId;
                            // Stores the pending consultation, with the booking's consultation
                            // type, before OpenPatientProfile is sent.
                            _selectedUser.PendingConsultationToOpen = new SelectedConsultationModel(newPatientId, consultation.Id, value.ConsultationTypeId, consultation, null, null);

                            MessagingCenter.Instance.Send("PatientSelectedMessage", "OpenPatientProfile", newPatientId);
                        });
                      
                    }
                    else if (value.ConsultationId == null)
                    {
                        Task.Run(async () =>
                        {
                            value.Status = 2;
                            await _repo.InsertOrUpdate(value);

                            var consultation = new Consultation()
                            {
                                Id = Guid.NewGuid(),
                                Datestamp = DateTime.Now,
                                ConsultationDate = DateTime.Now,
                                PatientId = (Guid)value.PartyId,
                                ConsultationTypeId = value.ConsultationTypeId, //fill consultationtype
                                PractitionerId = (await _repo.Database.Table<Person>().Where(o => o.Id == _creds.UserId && o.IsPractitioner == true).CountAsync()) > 0 ? (Guid?)_creds.UserId : null,//chance that the person is a practitioner
                                MobileAppProjectId = DorveLor.Bootstrap.Constants.Constants.Config.ProjectId,
                                RequestedById = _creds.UserId,
                                WorkFlowId = 0
                            };


                            consultation.AppId = (Guid) App.SelectedProjectId;

                            _selectedUser.SelectedPatientId = value.PartyId;
                            // The selected patient and consultation ids are set before the message
                            // is sent, and the message reads the consultation id back from
                            // _selectedUser.
                            _selectedUser.ConsultationId = consultation.Id;

                            MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation",
                                new SelectedConsultationModel(value.PartyId, (Guid) _selectedUser.ConsultationId, null, consultation,null,null));
                        });
                    }
                    else
                    {
                        // Patient and consultation both exist. If the patient row is missing
                        // locally, it is fetched before navigation, with the busy flag shown.
                        Task.Run(async () =>
                        {
                            value.Status = 2;
                            await _repo.InsertOrUpdate(value);

                            if ((await _repo.Database.Table<Patient>().FirstOrDefaultAsync(o => o.Id == value.PartyId)) == null)
                            {
                                GettingThingsReady = true;
                                var sync = new SyncAction
                                {
                                    FromBroker = true,
                                    CustomSyncType = DorveLor.Bootstrap.Constants.Constants.CustomSyncActions.ScheduledBookingDetails,
                                    AffectedId = value.Id,
                                    Priority = 1,
                                    FriendlyName = "Scheduled Booking Details"
                                };
                                // The banner action has no priority set. Both actions are stored,
                                // then run together in one SyncData call that is awaited, so
                                // navigation below waits for it.
                                var patientBannerSyncAction = new SyncAction
                                {
                                    FromBroker = true,
                                    CustomSyncType = DorveLor.Bootstrap.Constants.Constants.CustomSyncActions.PatientBanner,
                                    AffectedId = value.PartyId
                                };
                                await _repo.Insert(patientBannerSyncAction);

                                await _repo.Insert(sync);

                                await _sync.SyncData(new List<SyncAction>() { sync, patientBannerSyncAction });
                            }
                            _selectedUser.SelectedPatientId = value.PartyId;

                            // Anything other than true opens the booking's consultation directly
                            // instead of the patient profile.
                            if (value.OpenPatient == true)
                            {
                                _selectedUser.PendingConsultationToOpen = new SelectedConsultationModel(_selectedUser.SelectedPatientId, value.ConsultationId,
                                    value.ConsultationTypeId, null, null, null);
                                MessagingCenter.Instance.Send("PatientSelectedMessage", "OpenPatientProfile", (Guid) value.PartyId);
                            }
                            else
                            {
                                _selectedUser.ConsultationId = value.ConsultationId;
                                MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation",
                                    new SelectedConsultationModel(value.PartyId, (Guid) _selectedUser.ConsultationId, null, null, null, null));
                            }

                            // Cleared at the end of this flow even when the fetch above did not
                            // run.
                            GettingThingsReady = false;
                        });

                        
                    }
                }
                RaisePropertyChanged(nameof(SelectedPatient));
            }
        }

        private bool _gettingThingsReady;

        /// <summary>
        /// Busy flag set by RefreshData and by the third selection flow.
        /// </summary>
        public bool GettingThingsReady
        {
            get { return _gettingThingsReady; }
            set
            {
                if (_gettingThingsReady == value) return;
                _gettingThingsReady = value;
                RaisePropertyChanged(nameof(GettingThingsReady));
            }
        }

        private string _uploadProgress;

        /// <summary>
        /// Text of the form "N% complete", built from UploadPerc in the progress handler.
        /// </summary>
        public string UploadProgress
        {
            get { return _uploadProgress; }
            set
            {
                if (string.Equals(_uploadProgress, value, StringComparison.Ordinal)) return;
                _uploadProgress = value;
                RaisePropertyChanged(nameof(UploadProgress));
            }
        }


        private bool _searchingOnline;

        public bool SearchingOnline
        {
            get { return _searchingOnline; }
            set
            {
                if (_searchingOnline == value) return;
                _searchingOnline = value;
                RaisePropertyChanged(nameof(SearchingOnline));
            }
        }

        private int _uploadPerc;

        /// <summary>
        /// Whole-number percentage rounded from the progress ratio; set only on the main thread.
        /// </summary>
        public int UploadPerc
        {
            get { return _uploadPerc; }
            set
            {
                if (_uploadPerc == value) return;
                _uploadPerc = value;
                RaisePropertyChanged(nameof(UploadPerc));
            }
        }

        private string _progressText;

        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                if (string.Equals(_progressText, value, StringComparison.Ordinal)) return;
                _progressText = value;
                RaisePropertyChanged(nameof(ProgressText));
            }
        }

        private bool _noItems;

        /// <summary>
        /// Recomputed from Patients.Count after every reload.
        /// </summary>
        public bool NoItems
        {
            get { return _noItems; }
            set
            {
                if (_noItems == value) return;
                _noItems = value;
                RaisePropertyChanged(nameof(NoItems));
            }
        }

        public string EmptyPatientListDisplay => App.PatientDisplayNameMultiple;

        #region commands
        private ICommand _sortCommand;

        /// <summary>
        /// Built once on first read. The action sheet result is compared with the button titles, so
        /// the titles and the comparisons must match; cancelling, or any other result, leaves the
        /// sort unchanged.
        /// </summary>
        public ICommand SortCommand
        {
            get
            {
                if (_sortCommand == null)
                    _sortCommand = new Command(async () =>
                    {
                        var sortBy = await UserDialogs.Instance.ActionSheetAsync("Sort order", "cancel", null, null, "Start Time", "Patient Name");
                        if (sortBy == "Start Time")
                        {
                            // The existing collection is cleared and refilled instead of replaced,
                            // so the bound list view sees collection changes rather than a new
                            // instance.
                            this.SortDescriptors.Clear();
                            this.SortDescriptors.Add(new PropertySortDescriptor()
                            {
                                PropertyName = "StartTime",
                                SortOrder = Telerik.XamarinForms.Common.SortOrder.Ascending
                            });
                        }
                        else if (sortBy == "Patient Name")
                        {
                            this.SortDescriptors.Clear();
                            this.SortDescriptors.Add(new PropertySortDescriptor()
                            {
                                PropertyName = "FriendlyName",
                                SortOrder = Telerik.XamarinForms.Common.SortOrder.Ascending
                            });
                        }
                    });

                return _sortCommand;
            }
        }
        private ICommand _searchBarTextChangedCommand;
        

        /// <summary>
        /// Built once. The parameter is cast directly to TextChangedEventArgs, and a null parameter
        /// does nothing. SelectedPracticeId passes empty args to reload the list unfiltered by
        /// text.
        /// </summary>
        public ICommand SearchBarTextChangedCommand
        {
           get
            {
                if (_searchBarTextChangedCommand == null)
                    _searchBarTextChangedCommand = new Command<object>(async (f) =>
                    {
                       
                        var eventArgs = (TextChangedEventArgs)f;
                        if (eventArgs != null)
                        {
                            // The full filtered list is loaded here and loaded again inside
                            // Search, so each text change runs both queries.
                            var originalList = await GetPatients();
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                var patientIds = new List<Guid>();

                                patientIds.AddRange(await Search(eventArgs.NewTextValue));

                                patientIds = patientIds.Distinct().ToList();
                                // Filtering originalList by the matching ids keeps GetPatients'
                                // start-time order. For example, text "12" keeps only the bookings
                                // whose FriendlyName or IdentificationNo contains "12".
                                Patients = new ObservableCollection<ScheduledBooking>(originalList.Where(p => patientIds.Contains(p.Id)).ToList());
                                NoItems = Patients.Count == 0;
                                DataLoaded?.Invoke(this, null);
                            });
                        }
                    });

                return _searchBarTextChangedCommand;
            }
        }

        private ICommand _searchCommand;

        public ICommand SearchCommand
        {
            get
            {
                if (_searchCommand == null)
                    _searchCommand = new Command(() =>
                    {
                        var x = SearchText;
                    });

                return _searchCommand;
            }
        }

        private ICommand _addPatientCommand;
        /// <summary>
        /// Sends "Selected" with Guid.Empty under "PatientSelectedMessage"; the list itself is not
        /// changed.
        /// </summary>
        public ICommand AddPatientCommand
        {
            get
            {
                if (_addPatientCommand == null)
                    _addPatientCommand = new Command(async () =>
                    {
                        MessagingCenter.Instance.Send("PatientSelectedMessage", "Selected", Guid.Empty);
                    });

                return _addPatientCommand;
            }
        }
        #endregion

        /// <summary>
        /// Returns at most 100 bookings with status Booked that start from midnight today, for the
        /// selected project and, when one is chosen, the selected facility. The query orders by
        /// StartTime before Take, so the 100 earliest bookings are kept.
        /// </summary>
        private async System.Threading.Tasks.Task<List<ScheduledBooking>> GetPatients()
        {
            var today = DateTime.Now.Date;
            var list = (await _repo.Database.Table<ScheduledBooking>().Where(o => 
                o.Status == ScheduledBooking.BookingStatusEnum.Booked && o.StartTime >= today && o.AppId == App.SelectedProjectId 
			    && ((SelectedPracticeId == null || SelectedPracticeId == Guid.Empty) || (o.FacilityId == this.SelectedPracticeId))).OrderBy(o => o.StartTime).Take(100).ToListAsync()).ToList();

            // Consultation type names are fetched in one query for the distinct type ids of the
            // loaded bookings, then mapped by id.
            var consultationTypeIds = list.Select(o => o.ConsultationTypeId).Distinct().ToList();
            var consultationTypes = await _repo.Database.Table<ConsultationType>().Where(o => consultationTypeIds.Contains(o.Id)).ToListAsync();
            var typeDict = consultationTypes.ToDictionary(o => o.Id, i => i.Name);
            consultationTypes = null;

            foreach (var l in list)
            {
                // A type id with no matching ConsultationType row leaves FriendlyConsultationType
                // null.
                l.FriendlyConsultationType = typeDict.ContainsKey((Guid)l.ConsultationTypeId) ? typeDict[(Guid)l.ConsultationTypeId] : null;
            }

            // Re-sorts by StartTime and then FriendlyName. For example, two bookings at 09:00 end
            // up in name order.
            return list.OrderBy(o => o.StartTime).ThenBy(o => o.FriendlyName).ToList();//put it back into a mutable list
        }

        /// <summary>
        /// Lower-cases the text and matches it as a substring of the lower-cased FriendlyName or
        /// IdentificationNo. Empty text matches every booking from GetPatients, and a null
        /// IdentificationNo is skipped.
        /// </summary>
        private async System.Threading.Tasks.Task<List<Guid>> Search(string newTextVal)
        {
            var val = newTextVal.ToLower();
            List<ScheduledBooking> patients = await GetPatients();
            var list = patients.Where(p =>
                              val == null || val == "" ||
                              (p.FriendlyName.ToLower().Contains(val) ||
                              (p.IdentificationNo != null && p.IdentificationNo.ToLower().Contains(val))))
                              .Select(p => p.Id).ToList();

            return list;
        }
    }
}
