/*
 * Shows the signed-in practitioner's scheduled consultations (workflow step zero) as a sortable,
 * searchable list, joining local consultation rows to their patients. Each time the view appears
 * it subscribes to sync progress messages, reloads the list, raises DataLoaded and clears the
 * shared selected-user IDs. A pull-to-refresh queues a broker sync action. A later successful
 * "FullConsultation" sync whose consultation is still at workflow zero reloads the list on the
 * main thread. Selecting a row or adding a patient is passed on through MessagingCenter and not
 * handled here.
 */
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Pages;
using DorveLor.Providers.Interfaces;
using Torretec.Interfaces;
using Repository.Models;
using Repository.Models.ViewModels;
using SQLite;
using System;
using sys = System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Telerik.XamarinForms.DataControls.ListView;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Telerik.XamarinForms.Common;
using Torretec.Common.MessagingCenterMessages;
using Acr.UserDialogs;
using Torretec.Common.Sync;
using DorveLor.Bootstrap.Constants;
using Torretec.Common.Models;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// Shared state is the injected services plus the bindable properties; GetPatients is the
    /// single source for list contents, and every reload replaces Patients with a new collection
    /// and then updates NoItems before raising DataLoaded.
    /// </summary>
    public class ScheduledConsultationsListPageModel : FreshBasePageModel
    {
        private readonly IRepoService<SQLiteAsyncConnection> _repo;
        private readonly ICredentialService _creds;
        private readonly IWebApiComms _webApi;
        private readonly ISelectedUser _selectedUser;
        private readonly ISyncDataProvider<SyncAction> _sync;

        /// <summary>
        /// Raised after each time Patients is rebuilt, with null event args, so subscribers can
        /// react once the new list is in place.
        /// </summary>
        public event System.EventHandler DataLoaded;

        private ObservableCollection<SortDescriptorBase> sortDescriptors;

        public ScheduledConsultationsListPageModel(IRepoService<SQLiteAsyncConnection> repo, ICredentialService creds, IWebApiComms webApi, ISelectedUser selectedUser, ISyncDataProvider<SyncAction> sync)
        {
            // The default order is by consultation date and time, ascending. PropertyName must
            // match a property name on ScheduledConsultationDTO, as the sort command below also
            // relies on.
            sortDescriptors = new ObservableCollection<SortDescriptorBase>(new System.Collections.Generic.List<SortDescriptorBase>() { new PropertySortDescriptor() { PropertyName = "ConsultationDatetime", SortOrder = SortOrder.Ascending } });
            // Midnight of the current local day.
            SelectedDate = sys.DateTime.Now.Date;

            _repo = repo;
            _creds = creds;
            _webApi = webApi;
            _selectedUser = selectedUser;
            _sync = sync;
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Removing before adding keeps exactly one handler attached if Init runs more than
            // once for this instance, so a sync success does not trigger duplicate reloads.
            _sync.OnSuccessProcess -= _sync_OnSuccessProcess;
            _sync.OnSuccessProcess += _sync_OnSuccessProcess;
        }

        /// <summary>
        /// Only "FullConsultation" successes are considered. The affected consultation is read back
        /// from the local database; if it is missing, nothing happens. It only reloads when
        /// WorkFlowId is zero, the same filter GetPatients uses, so a consultation that has moved
        /// on to a later workflow step does not cause a refresh.
        /// </summary>
        private async void _sync_OnSuccessProcess(object sender, ISuccessProcessParams e)
        {
            if (e.Type != "FullConsultation")
                return;

            var _repoProvider = FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();
            var consu = await _repoProvider.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(o => o.Id == e.SyncAction.AffectedId).FirstOrDefaultAsync();

            if (consu == null)
                return;

            if (consu.WorkFlowId == 0)
            {
                // The reload and the collection swap run on the main thread because the handler
                // may be raised from the sync's thread and Patients is bound to the UI.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    var patients = await GetPatients();
                    Patients = new ObservableCollection<ScheduledConsultationDTO>(patients);

                    NoItems = Patients.Count == 0;
                    DataLoaded?.Invoke(this, null);
                });
            }
        }

        protected override async void ViewIsAppearing(object sender, System.EventArgs e)
        {
            // Unsubscribing first stops handlers from piling up, since this runs every time the
            // page appears.
            MessagingCenter.Unsubscribe<string, SyncActionProgress>(Torretec.Common.MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "Trigger");
            MessagingCenter.Subscribe<string, SyncActionProgress>(Torretec.Common.MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, "Trigger", (o, progress) =>
            {
                if (progress.SyncInProgress)
                {
                    // Progress with a zero total, or a count past the total, is ignored. Dividing
                    // by TotalCount + 1 keeps the figure below 100 while the sync runs: 5 of 9
                    // gives 5 / 10 × 100 = 50%, and 9 of 9 gives 90%.
                    if (progress.TotalCount > 0 && progress.CurrentCount <= progress.TotalCount)
                    {
                        var perc = ((double)progress.CurrentCount / ((double)progress.TotalCount + 1)) * 100;

                        // Only a higher percentage than the one shown is applied, so the handler
                        // never lowers the displayed progress.
                        if (perc > UploadPerc)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UploadPerc = (int)Math.Round(perc, 0);
                                UploadProgress = $"{UploadPerc}% complete";
                            });
                        }
                    }
                }
            });


            base.ViewIsAppearing(sender, e);

            // The list is loaded after the base call, then NoItems and DataLoaded follow in the
            // same order as the other reload paths.
            Patients = new ObservableCollection<ScheduledConsultationDTO>(await GetPatients());
            NoItems = Patients.Count == 0;
            
            DataLoaded?.Invoke(this, null);


            // Clears the batch, consultation and patient choices held by the shared selected-user
            // service, then asks patient views to refresh with Guid.Empty instead of a patient ID.
            _selectedUser.ConsultationBatchId = null;
            _selectedUser.ConsultationId = null;
            _selectedUser.SelectedPatientId = null;

            Xamarin.Forms.MessagingCenter.Instance.Send(Torretec.Common.MessagingCenterMessages.MessagingCenterMessages.PatientSelectedMessage, "RefreshPatientViews", Guid.Empty);
        }

        public ObservableCollection<SortDescriptorBase> SortDescriptors
        {
            get { return sortDescriptors; }
            set
            {
                if (sortDescriptors == value) return;

                sortDescriptors = value;
                RaisePropertyChanged(nameof(SortDescriptors));
            }
        }

        bool _refreshing;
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
        /// Sets Refreshing at once so the bound list shows its busy state. Patients is not reloaded
        /// here; the list changes only when a later load runs, such as the sync-success handler or
        /// the view appearing again.
        /// </summary>
        public void RefreshData()
        {
            Refreshing = true;


            // Runs the sync off the calling thread. The async lambda is not awaited, so
            // RefreshData returns at once and Refreshing stays true until the sync finishes or
            // fails, then it is reset on the main thread.
            Task.Factory.StartNew(async () =>
            {
                try
                {

                // The action is tied to the current user through AffectedId and is stored through
                // the repository before SyncData receives it in a one-item list.
                var sync = new SyncAction
                {
                    FromBroker = true,
                    CustomSyncType = Constants.CustomSyncActions.ScheduledConsultations,
                    AffectedId = _creds.UserId,
                    Priority = 2,
                    FriendlyName = "Scheduled Consultations"
                };

                await _repo.Insert(sync);

                await _sync.SyncData(new List<SyncAction>() { sync });
                }
                catch (Exception ex)
                {
                    // Failures from the insert or the sync are only written to debug output and
                    // are not shown to the user.
                    System.Diagnostics.Debug.WriteLine(ex);
                }
                finally
                {
                    Device.BeginInvokeOnMainThread(() => Refreshing = false);
                }
            });
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }

        DateTime _selectedDate;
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

        string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;

                _searchText = value;
                // Also raises a change for SearchCommand so bindings that depend on it are re-read
                // whenever the text changes.
                RaisePropertyChanged(nameof(SearchCommand));
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        ObservableCollection<ScheduledConsultationDTO> _patients;
        public ObservableCollection<ScheduledConsultationDTO> Patients
        {
            get { return _patients; }
            set
            {
                // object.Equals compares the collections by reference, so each reload, which
                // always builds a new collection, raises the change.
                if (Equals(Patients, value)) return;

                _patients = value;
                RaisePropertyChanged(nameof(Patients));
            }
        }

        ScheduledConsultationDTO _selectedPatient;
        public ScheduledConsultationDTO SelectedPatient
        {
            get { return _selectedPatient; }
            set
            {
                if (Equals(_selectedPatient, value)) return;

                // The chosen row is not kept: its person ID and consultation ID go out in a
                // SelectedConsultationModel message, and the backing field is set to null on the
                // main thread. Because the field stays null, tapping the same row again passes the
                // equality check and sends again. Setting null only raises the change.
                if (value != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.MessagingCenter.Instance.Send(Torretec.Common.MessagingCenterMessages.MessagingCenterMessages.PatientSelectedMessage, "SelectedConsultation", new SelectedConsultationModel(value.Person.Id, value.ConsultationId, null, null, null, null));
                        _selectedPatient = null;
                    });
                }


                RaisePropertyChanged(nameof(SelectedPatient));
            }
        }

        bool _gettingThingsReady;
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

        string priorUploadProgress;
        public string UploadProgress
        {
            get { return priorUploadProgress; }
            set
            {
                if (string.Equals(priorUploadProgress, value, StringComparison.Ordinal)) return;

                priorUploadProgress = value;
                RaisePropertyChanged(nameof(UploadProgress));
            }
        }

        string currentOnlineSearch;

        bool soOnline;
        public bool SearchingOnline
        {
            get { return soOnline; }
            set
            {
                if (soOnline == value) return;

                soOnline = value;
                RaisePropertyChanged(nameof(SearchingOnline));
            }
        }

        int priorUploadPerc;
        public int UploadPerc
        {
            get { return priorUploadPerc; }
            set
            {
                if (priorUploadPerc == value) return;

                priorUploadPerc = value;
                RaisePropertyChanged(nameof(UploadPerc));
            }
        }

        string prog;
        public string ProgressText
        {
            get { return prog; }
            set
            {
                if (string.Equals(prog, value, StringComparison.Ordinal)) return;

                prog = value;
                RaisePropertyChanged(nameof(ProgressText));
            }
        }

        bool _noItems;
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

        public string EmptyPatientListDisplay
        {
            get
            {
                return App.PatientDisplayNameMultiple;
            }
        }

        ICommand _sortCommand;
        public ICommand SortCommand
        {
            get
            {
                if (_sortCommand == null) _sortCommand = new Command(async () =>
                {
                    var sortBy = await UserDialogs.Instance.ActionSheetAsync("Sort order", "cancel", null, null, new string[] { "Consultation Time", "Patient Name" });

                    // Cancel or any other choice leaves the order as it is. The existing
                    // collection is cleared and refilled instead of replaced, so the setter does
                    // not run and the bound list sees the changes through the collection's own
                    // notifications.
                    if (sortBy == "Consultation Time")
                    {
                        SortDescriptors.Clear();
                        SortDescriptors.Add(new PropertySortDescriptor() { PropertyName = "ConsultationDatetime", SortOrder = SortOrder.Ascending });
                    }
                    else if (sortBy == "Patient Name")
                    {
                        SortDescriptors.Clear();
                        SortDescriptors.Add(new PropertySortDescriptor() { PropertyName = "FriendlyName", SortOrder = SortOrder.Ascending });
                    }
                });

                return _sortCommand;
            }
        }

        ICommand _searchBarTextChangedCommand;
        public ICommand SearchBarTextChangedCommand
        {
            get
            {
                if (_searchBarTextChangedCommand == null) _searchBarTextChangedCommand = new Command<object>(async (f) =>
                {

                    // A direct cast: an argument of another type throws, and a null argument skips
                    // the search.
                    var eventArgs = (TextChangedEventArgs)f;
                    if (eventArgs != null)
                    {
                        // The full list is loaded first; Search then loads it again on its own to
                        // work out which person IDs match.
                        var patients = await GetPatients();
                        var originalList = patients;

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var patientIds = new List<Guid>();

                            patientIds.AddRange(await Search(eventArgs.NewTextValue));
                            patientIds = patientIds.Distinct().ToList();

                            // Filtering is by person ID, so every consultation of a matching
                            // patient is kept, including that patient's other consultations, and
                            // the original time order is preserved.
                            Patients = new ObservableCollection<ScheduledConsultationDTO>(originalList.Where(p => patientIds.Contains(p.Person.Id)).ToList());
                            NoItems = Patients.Count == 0;

                            DataLoaded?.Invoke(this, null);
                        });
                    }
                });

                return _searchBarTextChangedCommand;
            }
        }

        ICommand _searchCommand;
        public ICommand SearchCommand
        {
            get
            {
                if (_searchCommand == null) _searchCommand = new Command(() =>
                {
                    var query = SearchText;
                });

                return _searchCommand;
            }
        }

        ICommand _addPatientCommand;
        public ICommand AddPatientCommand
        {
            get
            {
                if (_addPatientCommand == null) _addPatientCommand = new Command(async () =>
                {
                    // Sends "Selected" with Guid.Empty instead of a patient ID; this page does not
                    // handle the message itself.
                    MessagingCenter.Instance.Send(Torretec.Common.MessagingCenterMessages.MessagingCenterMessages.PatientSelectedMessage, "Selected", Guid.Empty);
                });

                return _addPatientCommand;
            }
        }

        /// <summary>
        /// Reads consultations at workflow step zero whose practitioner is the signed-in user,
        /// together with all patients that have a MasterPartyId. An inner join on PatientId drops
        /// consultations whose patient is missing or lacks a MasterPartyId. A patient with two such
        /// consultations appears twice. Results are ordered by full date and time ascending.
        /// </summary>
        private async Task<List<ScheduledConsultationDTO>> GetPatients()
        {
            var consultations = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(o => o.WorkFlowId == 0 && o.PractitionerId == _creds.UserId).ToListAsync());

            var consultationList = consultations.Select(o => o.Id).ToList();
            var scheduledConsults = consultations;

            var allPatientList = await _repo.Database.Table<Patient>().Where(o => o.MasterPartyId != null).ToListAsync();

            // ConsultationDate holds the date part only, while ConsultationDatetime keeps the time
            // for sorting and display. FriendlyName is copied from the person so the sort
            // descriptor can name it as a DTO property.
            var finalList = scheduledConsults.Join(allPatientList,
                consultation => consultation.PatientId,
                person => person.Id, 
                (consultation, person) => new ScheduledConsultationDTO
                { 
                    Person = person, 
                    ConsultationDate = consultation.ConsultationDate.Date, 
                    ConsultationDatetime = consultation.ConsultationDate, 
                    ConsultationId = consultation.Id, 
                    FriendlyName = person.FriendlyName }).OrderBy(o => o.ConsultationDatetime).ToList();

            return finalList;
        }

        private async Task<List<Guid>> Search(string newTextVal)
        {
            // The text is lowercased once here and compared against lowercased fields, so "SMI"
            // and "smi" find the same patients. The result can hold the same ID more than once
            // when a patient has several consultations.
            var val = newTextVal?.ToLower();

            var patients = await GetPatients();

            // Null or empty text matches everyone. Matching ignores case and looks for the text
            // anywhere in the ID number or display name. A null IdentificationNo or DisplayName
            // does not match.
            var patientIds = new List<Guid>(patients.Where(p => val == null || val == "" || (p.Person.IdentificationNo?.ToLower().Contains(val) ?? false) || (p.Person.DisplayName?.ToLower().Contains(val) ?? false)).ToList().Select(p => p.Person.Id).ToList());

            return patientIds;
        }
    }

    /// <summary>
    /// One row of the scheduled list: a patient together with one of that patient's consultations.
    /// </summary>
    public class ScheduledConsultationDTO
    {
        public CYVOVAN.Core.Models.Mobile.Person Person { get; set; }
        public Guid ConsultationId { get; set; }
        /// <summary>
        /// Time part set to midnight; see GetPatients.
        /// </summary>
        public DateTime ConsultationDate { get; set; }
        public DateTime ConsultationDatetime { get; set; }
        public string ConsultationTime
        {
            get
            {
                // 24-hour hours and minutes, so a consultation at 2:05 pm reads "14:05".
                return ConsultationDatetime.ToString("HH:mm");
            }
        }
        public string FriendlyName { get; set; }
    }
}
