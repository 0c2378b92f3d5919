using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Providers.Interfaces;
using Torretec.Common;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Repository.Models;
using Repository.Models.ViewModels;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Telerik.XamarinForms.ConversationalUI;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Consultation = CYVOVAN.Core.Models.Mobile.Consultation;
using ConsultationThread = CYVOVAN.Core.Models.Mobile.ConsultationThread;
using Person = CYVOVAN.Core.Models.Mobile.Person;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// View model for the Consultation Thread view/page which is an instance of the Consultation(s) view when someone clicks on the history of 
    /// of consultations, basically a detail or drill down to a consultation (Consultation thread is depicted like a WhatsApp chat with a provider)
    /// </summary>
    public class ConsultationThreadPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Interface for the IHcRepo
        /// </summary>
        private readonly ICyvovanRepo _cyvovanRepo;
        /// <summary>
        /// Interface for the Repository service
        /// </summary>
        private readonly IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        /// <summary>
        /// Interface for the Credentials service
        /// </summary>
        public ICredentialService _cred;

        /// <summary>
        /// Interface for the Web API service
        /// </summary>
        private readonly IWebApiComms _webApi;

        /// <summary>
        /// Interface for the Shell Chooser page
        /// </summary>
        private readonly IShellMasterDetailContainer _shell;
        /// <summary>
        /// Interface for the Sync Data service
        /// </summary>
        private readonly ISyncDataProvider<SyncAction> _sync;

        /// <summary>
        /// A <see cref="ISelectedUser"/> object containing the selected patient if exists
        /// </summary>
        private readonly ISelectedUser selectedUser;

        private Author _me;
        private Author _to;
        private DBUser _currentUser;
        private Person _practitioner;
        private bool _canRequestVideo;
        private Guid _consultationId;
        private Consultation _currentConsultation;
        private ObservableCollection<ConsultationThread> _messages = new ObservableCollection<ConsultationThread>();
        private string _outgoingText = string.Empty;

        /// <summary>
        /// model contructor for the ConsultationThread
        /// </summary>
        /// <param name="_cyvovanRepo">the Hcfrepository model</param>
        /// <param name="repo">the SQLiteAsyncConnection Repository model</param>
        /// <param name="cred">Credentials model</param>
        /// <param name="sync">ISyncDataProvider model which handles db sync</param>
        /// <param name="webApi">IWebApiComms model handling web api communications</param>
        /// <param name="shell">Device specific ShellMasterDetail model</param>
        public ConsultationThreadPageModel(ICyvovanRepo cyvovanRepo, IRepoService<SQLite.SQLiteAsyncConnection> repo,
            ICredentialService cred, ISyncDataProvider<SyncAction> sync, IWebApiComms webApi,
            IShellMasterDetailContainer shell, ISelectedUser _selectedUser)
        {
            _cyvovanRepo = cyvovanRepo;
            _repo = repo;
            _cred = cred;
            _sync = sync;
            _webApi = webApi;
            _shell = shell;
            selectedUser = _selectedUser;
        }

        /// <summary>
        /// Method that builds a chat message holding a picker to accept or reject the practitioner's video request
        /// </summary>
        private ConsultationThread RequestedVideo()
        {

            ItemPickerContext pickerContext = null;
            PickerItem pickerItem = null;
            ConsultationThread pickerMessage = null;

            var acceptVideo = "Accept Video";
            var rejectVideo = "Reject Video";
            pickerContext = new ItemPickerContext()
            {
                ItemsSource = new List<string>() { acceptVideo, rejectVideo }
            };
            // Runs on every property change of the picker context. Only a change to SelectedItem
            // that leaves a value counts as an answer, so a cleared selection does nothing.
            pickerContext.PropertyChanged += async (s, e) =>
            {
                if (e.PropertyName == "SelectedItem")
                {
                    if (pickerContext.SelectedItem != null)
                    {
                        var answerMessage = new ConsultationThread()
                        {
                            Id = Guid.NewGuid(),
                            Datestamp = DateTime.Now,
                            ConsultationId = ConsultationId,
                            ChangedById = _cred.UserId
                        };
                        // The workflow status sent depends on the picked text: "Accept Video"
                        // sends 3, anything else sends 12. The comparison uses the same variables
                        // that fill ItemsSource, so renaming a label keeps both sides in step.
                        var successUploaded1 = await _webApi.PostAsync<object>($"api/workflow/updateAutoWorkflow?consultationId={ConsultationId}&workflowStatusId={(pickerContext.SelectedItem.ToString().Equals(acceptVideo) ? 3 : 12)}", CurrentConsultation);
                        if (successUploaded1.Success)
                        {
                            //update the state of current consultation to the status that was sent
                            var status = await _repo.Database.Table<Consultation>().Where(o => o.Id.Equals(ConsultationId)).FirstOrDefaultAsync();
                            status.WorkFlowId = pickerContext.SelectedItem.ToString().Equals(acceptVideo) ? 3 : 12;
                            await _repo.InsertOrUpdate(status);
                            // remove the picker view
                            Device.BeginInvokeOnMainThread(() => Messages.Remove(pickerMessage));
                            UserDialogs.Instance.Toast(pickerContext.SelectedItem.ToString().Equals(acceptVideo) ? "Accepted the video request" : "Rejected the video request");
                        }
                        else
                        {
                            UserDialogs.Instance.Toast("Failed to update status");
                            // On failure the method returns before the answer is stored. The
                            // picker message stays in Messages, so the user can pick again.
                            return;
                        }

                        answerMessage.Message = pickerContext.SelectedItem.ToString().Equals(acceptVideo) ? "Accepted the video request" : "Rejected the video request";
                        // The answer is saved locally before it is shown, so it is part of the
                        // stored thread that Init reloads.
                        await _repo.InsertOrUpdate(answerMessage, true, true);
                        Device.BeginInvokeOnMainThread(() => Messages.Add(answerMessage));
                        // Only an accepted request sends the SelectedConsultation message,
                        // carrying the selected patient and this consultation id.
                        if (pickerContext.SelectedItem.ToString().Equals(acceptVideo))
                            MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(selectedUser.SelectedPersonId, ConsultationId, null, null, null, null));
                    }
                }
            };
            // The header reads To.Name, so To must already be set before this method is called.
            // Init sets To before it calls this method.
            pickerItem = new PickerItem()
            {
                Context = pickerContext,
                HeaderText = $"{To.Name} has requested video. Please select an action"
            };
            // The picker message gets no Id and no ConsultationId, and it is never written to the
            // repository here. It lives only in Messages.
            pickerMessage = new ConsultationThread()
            {
                Datestamp = DateTime.Now,
                PickerItem = pickerItem
            };
            return pickerMessage;
        }

        /// <summary>
        /// Command to request for sidebar to refresh ie determine if status has changed
        /// </summary>
        public Command RefreshCommand
        {
            // Each read creates a new Command.
            get
            {
                return new Command(async () =>
                {
                    UserDialogs.Instance.Toast("Validating Status...");
                    // This asks the broker for this consultation record only. Any resulting video
                    // request reaches the view through the subscription set up in Init.
                    var sync = new SyncAction
                    {
                        FromBroker = true,
                        MobileDbType = nameof(CYVOVAN.Core.Models.Mobile.Consultation),
                        Type = typeof(CYVOVAN.Core.Models.Mobile.Consultation).AssemblyQualifiedName,
                        AffectedId = ConsultationId
                    };
                    await _sync.SyncData(new List<SyncAction> { sync });
                    UserDialogs.Instance.Toast("Status Validated");
                });
            }
        }

        /// <summary>
        /// Author model of the middle of the chat window ie. the local user
        /// </summary>
        public Author Me
        {
            get => _me;
            set
            {
                if (Equals(_me, value)) return;
                _me = value;
                RaisePropertyChanged(nameof(Me));
            }
        }



        /// <summary>
        /// Author model of the Provider of the service ie. the one who we are communicating with(basically the personal right of the chat window)
        /// </summary>
        public Author To
        {
            get => _to;
            set
            {
                if (Equals(_to, value)) return;
                _to = value;
                RaisePropertyChanged(nameof(To));
            }
        }


        /// <summary>
        /// Current user model for the local user 
        /// </summary>
        public DBUser CurrentUser
        {
            get { return _currentUser; }
            private set
            {
                if (Equals(_currentUser, value)) return;
                _currentUser = value;
                RaisePropertyChanged(nameof(CurrentUser));
            }
        }

        /// <summary>
        /// Current user model for the provider of the service
        /// </summary>
        public Person Practitioner
        {
            get => _practitioner;
            set
            {
                if (Equals(_practitioner, value)) return;
                _practitioner = value;
                RaisePropertyChanged(nameof(Practitioner));
            }
        }


        /// <summary>
        /// List model of the messages that make up the chat window (to normally display all chat thread messages or a picker model to handle video request)
        /// </summary>
        public ObservableCollection<ConsultationThread> Messages
        {
            get => _messages;
            set
            {
                if (Equals(Messages, value)) return;
                _messages = value;
                RaisePropertyChanged(nameof(Messages));
            }
        }


        /// <summary>
        /// The model of the text being typed down at the moment before being sent to the other person at the other side of the chat window 
        /// </summary>
        public string OutGoingText
        {
            get => _outgoingText;
            set
            {
                if (string.Equals(_outgoingText, value, StringComparison.Ordinal)) return;
                _outgoingText = value;
                base.RaisePropertyChanged(nameof(OutGoingText));
            }
        }


        /// <summary>
        /// Boolean model that states if the video button should be available or not (so that no user continuously clicks the video request)
        /// </summary>
        public bool CanRequestVideo
        {
            get => _canRequestVideo;
            set
            {
                if (_canRequestVideo == value) return;
                _canRequestVideo = value;
                RaisePropertyChanged(nameof(CanRequestVideo));
            }
        }


        /// <summary>
        /// The consultation Id model for the consultation currently being displayed (6 Instance of consultation)
        /// </summary>
        public Guid ConsultationId
        {
            get => _consultationId;
            set
            {
                if (_consultationId == value) return;
                _consultationId = value;
                RaisePropertyChanged(nameof(ConsultationId));
            }
        }


        /// <summary>
        /// The consultation model for the consultation currently being displayed (6 Instance of consultation)
        /// </summary>
        public Consultation CurrentConsultation
        {
            get => _currentConsultation;
            set
            {
                if (Equals(_currentConsultation, value)) return;
                _currentConsultation = value;
                RaisePropertyChanged(nameof(CurrentConsultation));
            }
        }
        /// <summary>
        /// method that is called after the model has been created, to initial things before referencing them 
        /// e.g subscribing to some messaging center msgs
        /// </summary>
        /// <param name="initData">Data being passed to this view</param>
        public async override void Init(object initData)
        {
            var logged = await _cyvovanRepo.LoadUser();
            // Sync results for Consultation records arrive here. Only updates for the consultation
            // on screen are handled, and a picker is added only for workflow 1 set by someone
            // other than the current user. A request made by this user does not prompt this user.
            Xamarin.Forms.MessagingCenter.Subscribe<string, SyncAction>(Torretec.Common.MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, nameof(Consultation), async (sender, args) =>
                {
                    if (ConsultationId == args.AffectedId)
                    {
                        var cons = await _repo.Database.Table<Consultation>().Where(o => o.Id == args.AffectedId).FirstOrDefaultAsync();
                        if (cons.WorkFlowId == 1 && cons.ChangedBy != _cred.UserId)
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Messages.Add(RequestedVideo());
                            });
                    }
                });
            // Detaching before attaching keeps a repeated Init from subscribing the handler twice.
            _sync.OnSuccessProcess -= _sync_OnSuccessProcess;
            _sync.OnSuccessProcess += _sync_OnSuccessProcess;
            // CurrentUser is read only after LoadUser has completed. Me's name is built from it.
            CurrentUser = _cyvovanRepo?.CurrentUser;

            Me = new Author()
            {
                //Here we are setting up the local user author
                Avatar = "patient_avatar",
                Name = $"{CurrentUser.FirstName} {CurrentUser.LastName}",
                Data = CurrentUser
            };
            To = new Author()
            {
                //Here we are setting up the practitioner author
                Avatar = "dr_avatar",
                Name = "Practitioner",
                Data = Practitioner
            };
            // initData must be a Guid. Otherwise only the two authors are set and the thread stays
            // empty.
            if (initData is Guid consultationId)
            {
                ConsultationId = consultationId;
                //Pulling out All the Messages based on the consultation Id and reassigning it back to Messages
                CurrentConsultation = await _repo.Database.Table<Consultation>().Where(o => o.Id.Equals(consultationId)).FirstOrDefaultAsync();
                // The video button is enabled for every workflow id except 9, 8 and 1.
                if (CurrentConsultation.WorkFlowId != 9 && CurrentConsultation.WorkFlowId != 8 && CurrentConsultation.WorkFlowId != 1/*For receiving a new request*/)
                {
                    CanRequestVideo = true;
                }
                Practitioner = await _repo.Database.Table<Person>().Where(o => o.Id == CurrentConsultation.PractitionerId).FirstOrDefaultAsync();
                // If no Person row matches, the placeholder name "Practitioner" stays.
                if (Practitioner != null) To.Name = $"{Practitioner.FirstName} {Practitioner.LastName}";
                var lst = await _repo.Database.Table<ConsultationThread>().Where(o => o.ConsultationId == consultationId).ToListAsync();

                // A pending request from the other side is shown as a picker appended after the
                // stored messages.
                if (CurrentConsultation.WorkFlowId == 1 && CurrentConsultation.ChangedBy != _cred.UserId) lst.Add(RequestedVideo());

                Messages = new ObservableCollection<ConsultationThread>(lst);

                // History is fetched from the back end only when video cannot be requested and
                // nothing is stored locally. The rows come back through _sync_OnSuccessProcess.
                if (!CanRequestVideo && Messages.Count == 0)
                {
                    UserDialogs.Instance.ShowLoading("Fetching history..");
                    var sync = new SyncAction
                    {
                        FromBroker = true,
                        MobileDbType = nameof(ConsultationThread),
                        Url = $"api/consultation/consultationThreads/{consultationId}",
                        Type = typeof(CYVOVAN.Core.Models.Mobile.ConsultationThread).AssemblyQualifiedName
                    };
                    // The sync action is stored before it runs.
                    await _repo.Insert(sync); await _sync.SyncData(new List<SyncAction> { sync });

                    UserDialogs.Instance.HideLoading();
                }
            }
        }
        /// <summary>
        /// Called when a communication has successfully been sent to the backend and a response received, this handles the addition 
        /// of received messages which have not appeared as yet.
        /// </summary>
        /// <param name="sender">The sender of this process</param>
        /// <param name="par">The ISuccessProcessParams paramaters</param>
        private async void _sync_OnSuccessProcess(object sender, ISuccessProcessParams par)
        {
            // Only ConsultationThread syncs are handled. Consultation syncs go through the
            // messaging center subscription.
            if (par.Type != nameof(ConsultationThread)) return;
            // A sync without AffectedId, such as the whole-thread fetch in Init, rebuilds the list
            // from local rows only. Any in-memory picker entry is not carried over.
            if (!par.SyncAction.AffectedId.HasValue)
            {
                Messages = new ObservableCollection<ConsultationThread>(await _repo.Database.Table<ConsultationThread>()
                .Where(o => o.ConsultationId == ConsultationId).ToListAsync());
            }
            else
            {
                var msg = await _repo.Database.Table<ConsultationThread>().Where(i => i.Id == par.SyncAction.AffectedId).FirstOrDefaultAsync();
                if (msg.ConsultationId == ConsultationId)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Replacing by Id keeps a message that is already shown, such as one added
                        // locally and then echoed back by sync, from appearing twice.
                        var obj = Messages.FirstOrDefault(o => o.Id == msg.Id);
                        if (obj != null)
                            Messages.Remove(obj);
                        Messages.Add(msg);
                    });
                }
            }
        }

        /// <summary>
        /// Command to request a video to start/start a video
        /// </summary>
        public ICommand VideoCommand
        {
            get
            {
                return new Command(async () =>
                {
                    UserDialogs.Instance.Toast("Requesting video...");
                    // This posts workflow status 1. Init and the subscription treat that same id
                    // as a pending request from the other party.
                    var successUploaded = await _webApi.PostAsync<object>($"api/workflow/updateAutoWorkflow?consultationId={CurrentConsultation.Id}&workflowStatusId=1", CurrentConsultation);
                    if (successUploaded.Success)
                    {
                        var consultationThread = new ConsultationThread()
                        {
                            Id = Guid.NewGuid(),
                            ConsultationId = CurrentConsultation.Id,
                            Datestamp = DateTime.Now,
                            ChangedById = _cred.UserId,
                            Message = "Requested video, waiting for response..."
                        };
                        await _repo.InsertOrUpdate(consultationThread, true, true);
                        Device.BeginInvokeOnMainThread(() => Messages.Add(consultationThread));
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Failed to update status");
                        // On failure the consultation record is re-synced from the broker, so the
                        // local copy follows the server.
                        var sync = new SyncAction
                        {
                            FromBroker = true,
                            MobileDbType = nameof(CYVOVAN.Core.Models.Mobile.Consultation),
                            Type = typeof(CYVOVAN.Core.Models.Mobile.Consultation).AssemblyQualifiedName,
                            AffectedId = CurrentConsultation.Id
                        };
                        await _sync.SyncData(new List<SyncAction> { sync });
                        return;
                    }

                });
            }
        }
    }
}
