/*
 * Drives the patient's status screen for one consultation. It loads the consultation chosen in
 * _selectedUser from the local SQLite repository, and SetupScreen then sets the text, buttons and
 * flags for the consultation's current workflow step. Reaching a doctor goes through
 * CheckOnlinePractitioners, which asks the web API how many practitioners are online and moves the
 * consultation between the awaiting-type and waiting-for-practitioner steps; when doctors are
 * online, payment by voucher or card comes before RequestVirtualConsultation moves it to Booked.
 * Workflow changes that go to the server are posted first and written locally only when the post
 * succeeds. Card checkouts finish later through the payment service's OnResult and OnError events,
 * matched by _checkOutId, while sync events and MessagingCenter messages reload data while the
 * page is open.
 */
using FreshMvvm;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading.Forms;
using Xamarin.Forms;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common;
using Torretec.Common.MessagingCenterMessages;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Permission = Plugin.Permissions.Abstractions.Permission;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Repository.Models.DbModels;
using Repository.Models.ViewModels;
using DorveLor.Bootstrap.Constants;
using DorveLor.Providers.Interfaces;
using Xamarin.Essentials;

namespace DorveLor.Core.PageModels
{
    public class ConsultationStatusPageModel : FreshBasePageModel
    {

        /// <summary>
        /// Receives the add-consultation page as its new detail page in CreateNewConsultation.
        /// </summary>
        private IShellMasterDetailContainer _shell;
        private IMediaProvider _MediaProvider;
        private IMobileHelper _mobileHelper;
        private IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        private IAudioService _audio;
        private IWebApiComms _webApi;
        /// <summary>
        /// Pushes pending SyncActions before server workflow changes, and its OnSuccessProcess
        /// event feeds _sync_OnSuccessProcess.
        /// </summary>
        private ISyncDataProvider<SyncAction> _sync;
        private ICredentialService _cred;
        /// <summary>
        /// Card checkout service; its OnResult and OnError events are wired in the constructor and
        /// finish the external checkouts started by PeachPaymentCommand.
        /// </summary>
        private readonly IPeachPayment _peachPayment;
        /// <summary>
        /// Supplies the selected person and consultation id; LoadData copies the consultation id,
        /// and ViewIsAppearing compares against it.
        /// </summary>
        private readonly ISelectedUser _selectedUser;

        /// <summary>
        /// Shape of the reply from the online-practitioner endpoint; GetPractitionerOnlineCount
        /// reads only Count.
        /// </summary>
        private class OnlinePractitionersJson
        {
            public int Count { get; set; }
        }

        /// <summary>
        /// Set to true by LoadData once the consultation and the cancel flag are loaded; nothing in
        /// this class sets it back to false.
        /// </summary>
        private bool _dataLoaded;

        public bool DataLoaded
        {
            get => _dataLoaded;
            set
            {
                if (_dataLoaded != value)
                {
                    _dataLoaded = value;
                    RaisePropertyChanged(nameof(DataLoaded));
                }
            }
        }

        private bool _navigatedExternallyForFiles;

        /// <summary>
        /// True while a card checkout is open outside this page: set before ProcessCheckout and
        /// cleared by both checkout event handlers.
        /// </summary>
        public bool NavigatedExternallyForFiles
        {
            get => _navigatedExternallyForFiles;
            set
            {
                if (_navigatedExternallyForFiles != value)
                {
                    _navigatedExternallyForFiles = value;
                    RaisePropertyChanged(nameof(NavigatedExternallyForFiles));
                }
            }
        }

        public ConsultationStatusPageModel(
            IShellMasterDetailContainer shell,
            IMediaProvider MediaProvider,
            IMobileHelper mobileHelper,
            IRepoService<SQLite.SQLiteAsyncConnection> repo,
            IWebApiComms webApi,
            IAudioService audio,
            ICredentialService cred,
            ISyncDataProvider<SyncAction> sync,
            IPeachPayment peachPayment,
            ISelectedUser selectedUser
        )
        {
            _shell = shell;
            _MediaProvider = MediaProvider;
            _mobileHelper = mobileHelper;
            _repo = repo;
            _webApi = webApi;
            _audio = audio;
            _cred = cred;
            _sync = sync;
            _peachPayment = peachPayment;
            _selectedUser = selectedUser;

            // The handlers stay attached for the life of the page model; _peachPayment_OnResult
            // drops results when no checkout id is pending.
            _peachPayment.OnError += _peachPayment_OnError;
            _peachPayment.OnResult += _peachPayment_OnResult;
        }

        /// <summary>
        /// True from the start of an external checkout until OnResult or OnError. While it is set
        /// for the same consultation, ViewIsAppearing does not reload, so coming back from the
        /// checkout does not reset the screen.
        /// </summary>
        private bool checkoutInProgress = false;
        /// <summary>
        /// Checkout id of the pending card payment; null means no checkout is awaited. It is sent
        /// back to the server with the result and cleared once that result is handled.
        /// </summary>
        private string _checkOutId = null;
        /// <summary>
        /// Id of the payment record saved for the most recent checkout, assigned in both
        /// external-checkout branches.
        /// </summary>
        private Guid peachPaymentId;

        /// <summary>
        /// Resets all checkout state, so a result that arrives later is ignored. It then re-renders
        /// the current step with autoOpen and sets the failure title afterwards.
        /// </summary>
        private void _peachPayment_OnError(object sender, IPeachPaymentError e)
        {

            checkoutInProgress = false;
            NavigatedExternallyForFiles = false;
            _checkOutId = null;
            SetupScreen(true);
            StatusTitle = "Could not create payment";
        }

        private void _peachPayment_OnResult(object sender, IPeachPaymentTransaction e)
        {
            // Results that arrive with no checkout pending are dropped, for example a second
            // result after the first one has cleared _checkOutId.
            if (String.IsNullOrEmpty(_checkOutId))
                return;

            checkoutInProgress = false;

            // A null transaction counts as an abandoned checkout: the step is re-rendered with
            // autoOpen, and _checkOutId keeps its value.
            if (e == null)
            {
                SetupScreen(true);
            }
            else
            {
                // Validation runs on a background task whose StartNew result is not awaited, so
                // this handler returns at once.
                var task = Task.Factory.StartNew(async () =>
                {
                    NavigatedExternallyForFiles = false;
                    Loading = true;
                    StatusTitle = "Validating Payment...";
                    // The server checks the checkout by id and resource path, then returns the
                    // card registration and the payment record; either one may be null.
                    var ret = await _webApi.PostAsync<Tuple<PeachUserRegistration, PeachPayment>>("api/peachPaymentsHelper/regResult", new { checkoutId = _checkOutId, resourcePath = e.ResourcePath });
                    if (ret.Success)
                    {
                        if (ret.Data.Item1 != null)
                        {
                            // Returned records are stored locally whatever the payment outcome,
                            // before success is checked.
                            await _repo.InsertOrUpdate(ret.Data.Item1);
                        }

                        if (ret.Data.Item2 != null)
                        {
                            await _repo.InsertOrUpdate(ret.Data.Item2);
                        }

                        // Only a PaymentSuccess of exactly true continues, and the Booked request
                        // is marshalled to the main thread; null or false shows the failure layout
                        // instead.
                        if (ret.Data.Item2?.PaymentSuccess == true)
                            Device.BeginInvokeOnMainThread(async () => await RequestVirtualConsultation());
                        else
                        {
                            SetupScreen();
                            StatusTitle = "Could not complete payment";

                            if (!string.IsNullOrEmpty(ret.Data.Item2?.ResultCodeDescription))
                                StatusDetail = ret.Data.Item2?.ResultCodeDescription ?? "";

                            // This is assigned after the payment's description, so when both
                            // descriptions are present the registration's text ends up in
                            // StatusDetail.
                            if (!string.IsNullOrEmpty(ret.Data.Item1?.ResultCodeDescription))
                                StatusDetail = ret.Data.Item1.ResultCodeDescription ?? "";

                            IsError = true;

                        }
                    }
                    else
                    {
                        // A failed validation call re-renders with autoOpen. In the awaiting-type
                        // step with a single payment method, this opens that method again.
                        SetupScreen(true);
                    }
                    // Cleared when validation finishes, whatever the outcome, so any later result
                    // for this checkout is dropped at the top of the handler.
                    _checkOutId = null;
                });
            }
        }

        /// <summary>
        /// Runs on each initialisation. It replaces the consultation sync subscription and attaches
        /// the OnSuccessProcess handler.
        /// </summary>
        public override async void Init(object initData)

        {

            base.Init(initData);

            // Removing the registration with the same subscriber and message first stops repeated
            // Init calls from running the callback several times for one message.
            MessagingCenter.Unsubscribe<string, SyncAction>(

            MessagingCenterMessages.SyncDataServiceMessage, "Consultation");

            MessagingCenter.Subscribe<string, SyncAction>(

            MessagingCenterMessages.SyncDataServiceMessage, "Consultation",

            async (sender, args) =>

            {

                // Only sync messages for the consultation on screen are handled; the others are
                // ignored.
                if (CurrentConsultationId == args.AffectedId)

                {

                    // The consultation is reloaded with its child records so the setter can
                    // compare its id and workflow step with the current one.
                    var lastCon = await _repo.Database.GetWithChildrenAsync<Consultation>(args.AffectedId);

                    if(lastCon != null)

                    {

                        // The assignment runs on the main thread because the setter may call
                        // SetupScreen. ShowCancel is recomputed for the step that was just loaded.
                        Device.BeginInvokeOnMainThread(async () =>

                        {

                            ConsultancyMetaData = lastCon;

                            var canC = await CanCancel();

                            ShowCancel = canC;

                        });
                        // Broadcasts the patient and consultation ids, with the remaining fields
                        // null, right after the main-thread work is queued.
                        MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(ConsultancyMetaData.PatientId, ConsultancyMetaData.Id, null, null, null, null));
                    }

                }

            });

            _sync.OnSuccessProcess += _sync_OnSuccessProcess;
        }

        /// <summary>
        /// Reacts to processed sync items by their Type string. The four Type values tested are
        /// distinct, so one event can enter at most one branch.
        /// </summary>
        private async void _sync_OnSuccessProcess(object sender, ISuccessProcessParams e)
        {
            try

            {

                if (e.Type == "ConsultationPractitionerComm")

                {

                    // Loads the synced communication record; a record that belongs to another
                    // consultation ends the handler.
                    var comm = await _repo.Database.Table<ConsultationPractitionerComm>().Where(o => o.Id == e.SyncAction.AffectedId).FirstOrDefaultAsync();

                    if (comm.ConsultationId != CurrentConsultationId)
                        return;

                    var person = await _repo.Database.Table<Person>().Where(z => z.Id == _selectedUser.SelectedPersonId).FirstOrDefaultAsync();

                    bool practAvailable = true;

                    // Availability is checked only when the selected person has an assigned
                    // practitioner. Otherwise practAvailable stays true and only the communication
                    // status decides.
                    if (person.PractitionerId.HasValue && person.PractitionerId != Guid.Empty)
                    {
                        // The newest availability record by Datestamp wins, and it counts as
                        // available only when Available equals 1. With no record at all, avail is
                        // null and the comparison is false, so the practitioner counts as
                        // unavailable.
                        var avail = await _repo.Database.Table<UserAvailabilityHistory>().Where(o => o.UserId == person.PractitionerId)
                            .OrderByDescending(o => o.Datestamp).FirstOrDefaultAsync();

                        practAvailable = avail?.Available == 1;
                    }

                    // Example: a TimeOut status sets the flag even when the latest Available is 1.
                    // Any status other than dropped-out or timed-out, with the latest Available
                    // equal to 1, clears it.
                    YourPractitionerNotAvailable = comm.Status == (int)Repository.PractitionerCommAcceptStatus.PractitionerDroppedOut
                || comm.Status == (int)Repository.PractitionerCommAcceptStatus.TimeOut || !practAvailable; ;

                }

                if (e.Type == Constants.CustomSyncActions.LatestUserAvailabilityHistory)

                {

                    var person = await _repo.Database.Table<Person>().Where(z => z.Id == _selectedUser.SelectedPersonId).FirstOrDefaultAsync();

                    var avail = await _repo.Database.Table<UserAvailabilityHistory>().Where(o => o.UserId == person.PractitionerId)

                        .OrderByDescending(o => o.Datestamp).FirstOrDefaultAsync();

                    // A missing record also sets the flag here, because null != 1 is true.
                    // Example: latest Available 0 gives true, and latest Available 1 gives false.
                    YourPractitionerNotAvailable = avail?.Available != 1; ;

                }

                // A sync of the assigned practitioner's person record reloads the consultation
                // through LoadData.
                if (e.Type == "Person" && e.SyncAction.AffectedId == ConsultancyMetaData.PractitionerId)

                {

                    LoadData();

                }

                // An availability notice for this consultation starts a new online check, but only
                // while the consultation is waiting for a practitioner.
                if (e.Type == "PractitionersAvailable" && e.SyncAction.AffectedId == ConsultancyMetaData.Id)

                {

                    if (ConsultancyMetaData.WorkFlowId == Workflow.AwaitingPractitionerAvailToStart)

                    {

                        await CheckOnlinePractitioners();

                    }

                }

            }

            catch

            {

                // Any exception from the branches above stops here and is not rethrown.
                Debugger.Break();

            }

        }

        /// <summary>
        /// Offers Cancel when the consultation type's configuration lists Cancelled as reachable
        /// from the current step, or always in the two pre-booking steps. Example: a Booked
        /// consultation whose type has a Booked-to-Cancelled entry gives true; PractitionerAccepted
        /// without such an entry gives false.
        /// </summary>
        private async Task<bool> CanCancel()

        {

            // Loads the consultation type with its children and flattens all of its workflow
            // entries into one list.
            var consultationTypeWorkflows = (await _repo.Database.GetAllWithChildrenAsync<ConsultationType>(o => o.Id == ConsultancyMetaData.ConsultationTypeId))

                    .SelectMany(o => o.ConsultationTypeWorkflows).ToList();



            // Keeps only the Cancelled transitions that start from the current step; the > 0
            // filter drops zero ids.
            var availableWorkflows = consultationTypeWorkflows.Where(o => o.WorkflowId == ConsultancyMetaData.WorkFlowId)

                .SelectMany(o => o.ConsultationTypeWorkflowAvailability.Where(q => q.AvailableWorkflowId == Workflow.Cancelled)

                .Select(i => i.AvailableWorkflowId)).Where(o => o > 0).ToList();



            // Awaiting-type and waiting-for-practitioner consultations can be cancelled whatever
            // the type's configuration says.
            return availableWorkflows.Count > 0 || ConsultancyMetaData.WorkFlowId == Workflow.Awaitingtype
                || ConsultancyMetaData.WorkFlowId == Workflow.AwaitingPractitionerAvailToStart;

        }

        protected override void ViewIsAppearing(object sender, EventArgs e)

        {

            base.ViewIsAppearing(sender, e);



            //Do not reload the data if still checking out

            if (checkoutInProgress == false || CurrentConsultationId != _selectedUser.ConsultationId)

                LoadData();



            // Starts a background online check when returning to the same consultation while it
            // still waits for a practitioner. LoadData assigns its values on a background task, so
            // CurrentConsultationId and ConsultancyMetaData may still hold earlier values at this
            // point.
            if (CurrentConsultationId == _selectedUser.ConsultationId && ConsultancyMetaData != null && ConsultancyMetaData.WorkFlowId == Workflow.AwaitingPractitionerAvailToStart)

            {

                var task = Task.Factory.StartNew(async () =>

                {

                    await CheckOnlinePractitioners();

                });

            }

        }

        /// <summary>
        /// Id of the consultation on screen, copied from _selectedUser by LoadData; incoming sync
        /// ids are compared against it.
        /// </summary>
        private Guid? _currentConsultationId;

        public Guid? CurrentConsultationId
        {
            get => _currentConsultationId;
            set
            {
                if (_currentConsultationId != value)
                {
                    _currentConsultationId = value;
                    RaisePropertyChanged(nameof(CurrentConsultationId));
                }
            }
        }

        /// <summary>
        /// Loads the selected consultation on a background task and returns immediately. Assigning
        /// ConsultancyMetaData re-renders the screen only when the id or workflow step changed;
        /// ShowCancel and DataLoaded are set after that assignment.
        /// </summary>
        private void LoadData()

        {

            var task = Task.Factory.StartNew(async () =>

            {

                CurrentConsultationId = _selectedUser.ConsultationId;



                var lastCon = await _repo.Database.GetWithChildrenAsync<Consultation>(CurrentConsultationId);



                ConsultancyMetaData = lastCon;

                ShowCancel = await CanCancel();

                DataLoaded = true;

            });

        }

        /// <summary>
        /// Computed by CanCancel after each load and after each consultation sync message.
        /// </summary>
        private bool _showCancel;

        public bool ShowCancel

        {

            get => _showCancel;

            set

            {

                if (_showCancel != value)

                {

                    _showCancel = value;

                    RaisePropertyChanged(nameof(ShowCancel));

                }

            }

        }


        private bool _loading;

        public bool Loading

        {

            get => _loading;

            set

            {

                if (_loading != value)

                {

                    _loading = value;

                    RaisePropertyChanged(nameof(Loading));

                }

            }

        }

        /// <summary>
        /// Set together with the status text on payment and voucher failures; ClearScreen clears
        /// it.
        /// </summary>
        private bool _isError;

        public bool IsError

        {

            get => _isError;

            set

            {

                if (_isError != value)

                {

                    _isError = value;

                    RaisePropertyChanged(nameof(IsError));

                }

            }

        }

        /// <summary>
        /// Replaces the shell's detail page with the add-consultation page inside a navigation
        /// page. The PrimaryColor resource must exist and hold a Color, or the lookup or the cast
        /// throws.
        /// </summary>
        private async Task CreateNewConsultation()

        {

            var page = FreshPageModelResolver.ResolvePageModel<AddConsultationPageModel>();

            var navigationContainer = new NavigationPage(page);
            navigationContainer.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
            _shell.SetDetailPageExternally(navigationContainer);

        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)

        {

            base.ViewIsDisappearing(sender, e);

        }

        /// <summary>
        /// Main status line. Several flows set it right after SetupScreen to replace the step's
        /// default text.
        /// </summary>
        private string _statusTitle;

        public string StatusTitle

        {

            get => _statusTitle;

            set

            {

                if (_statusTitle != value)

                {

                    _statusTitle = value;

                    RaisePropertyChanged(nameof(StatusTitle));

                }

            }

        }



        private string _statusDetail;

        public string StatusDetail

        {

            get => _statusDetail;

            set

            {

                if (_statusDetail != value)

                {

                    _statusDetail = value;

                    RaisePropertyChanged(nameof(StatusDetail));

                }

            }

        }



        /// <summary>
        /// ButtonCommand compares this text with a literal to choose its action, so the label set
        /// in CheckOnlinePractitioners and the one tested in ButtonCommand must stay identical.
        /// </summary>
        private string _buttonText;

        public string ButtonText

        {

            get => _buttonText;

            set

            {

                if (_buttonText != value)

                {

                    _buttonText = value;

                    RaisePropertyChanged(nameof(ButtonText));

                }

            }

        }





        /// <summary>
        /// Set only when the Booked request fails; RetryCommand clears it before trying again.
        /// </summary>
        private bool _showRetry;

        public bool ShowRetry

        {

            get => _showRetry;

            set

            {

                if (_showRetry != value)

                {

                    _showRetry = value;

                    RaisePropertyChanged(nameof(ShowRetry));

                }

            }

        }



        /// <summary>
        /// Filled from the consultation type's payment methods in the awaiting-type step. Together
        /// with AllowCredit it decides whether SetupScreen opens a payment flow on its own.
        /// </summary>
        private bool _allowVouchers;

        public bool AllowVouchers

        {

            get => _allowVouchers;

            set

            {

                if (_allowVouchers != value)

                {

                    _allowVouchers = value;

                    RaisePropertyChanged(nameof(AllowVouchers));

                }

            }

        }



        private bool _allowCredit;

        public bool AllowCredit

        {

            get => _allowCredit;

            set

            {

                if (_allowCredit != value)

                {

                    _allowCredit = value;

                    RaisePropertyChanged(nameof(AllowCredit));

                }

            }

        }



        /// <summary>
        /// Marks that the awaiting-type step needs a voucher or card before the consultation can be
        /// requested.
        /// </summary>
        private bool _paymentRequired;

        public bool PaymentRequired

        {

            get => _paymentRequired;

            set

            {

                if (_paymentRequired != value)

                {

                    _paymentRequired = value;

                    RaisePropertyChanged(nameof(PaymentRequired));

                }

            }

        }





        /// <summary>
        /// The consultation on screen. Most methods and commands dereference it without a null
        /// check, so it must be loaded before SetupScreen or any command runs.
        /// </summary>
        private Consultation _consultancyMetaData;

        public Consultation ConsultancyMetaData

        {

            get

            {

                return _consultancyMetaData;

            }

            set

            {

                // Two nulls or the same instance return here without any notification.
                if (Equals(_consultancyMetaData, value))

                    return;



                bool doSetup = false;



                // The first load, or clearing the value, always re-renders.
                if (_consultancyMetaData == null || value == null)

                    doSetup = true;



                if (_consultancyMetaData != null && value != null)

                {

                    if (_consultancyMetaData.Id != value.Id)

                        doSetup = true;



                    // Example: the same consultation reloaded with WorkFlowId moved from Booked to
                    // PractitionerAccepted re-renders. Reloaded with the same id and step, the new
                    // instance is stored without a re-render.
                    if (_consultancyMetaData.Id == value.Id && _consultancyMetaData.WorkFlowId != value.WorkFlowId)

                        doSetup = true;

                }



                _consultancyMetaData = value;

                // Command bindings are refreshed on every stored change; PrevCommand and
                // NextCommand build a new Command on each get.
                RaisePropertyChanged("PrevCommand");

                RaisePropertyChanged("NextCommand");

                RaisePropertyChanged("RecallCommand");



                // A change of ConsultancyMetaData itself is announced only together with a
                // re-render.
                if (doSetup)

                {

                    SetupScreen(true);

                    RaisePropertyChanged(nameof(ConsultancyMetaData));

                }

            }

        }

        private bool _canRefresh;

        public bool CanRefresh

        {

            get => _canRefresh;

            set

            {

                if (_canRefresh != value)

                {

                    _canRefresh = value;

                    RaisePropertyChanged(nameof(CanRefresh));

                }

            }

        }

        /// <summary>
        /// Resets the status text and flags that every step uses. Fee and the icon fields are left
        /// alone; SetupScreen clears those separately.
        /// </summary>
        public void ClearScreen()

        {

            StatusTitle = null;

            StatusDetail = null;

            ButtonText = null;

            ShowRetry = false;

            AllowCredit = false;

            PaymentRequired = false;

            AllowVouchers = false;

            IsError = false;

            Loading = false;

            CanRefresh = false;

        }



        /// <summary>
        /// Renders the current workflow step from scratch and needs ConsultancyMetaData to be set.
        /// autoOpen lets the waiting and awaiting-type steps start work on their own: an online
        /// check, and in awaiting-type a single available payment method. Callers pass false when
        /// they only want the step drawn.
        /// </summary>
        public void SetupScreen(bool autoOpen = false)

        {

            ClearScreen();

            Fee = null;

            IconDisplayHeader = null;

            IconDisplayText = null;

            Icon = null;



            switch (ConsultancyMetaData.WorkFlowId)

            {

                // Booked shows the patient's name where the later steps show the doctor's.
                case Workflow.Booked:

                    StatusTitle = "Your consultation request is pending. Please wait for a Doctor to accept the request.";

                    CanRefresh = true;

                    Loading = true;

                    LoadPatient();

                    break;

                case Workflow.VCCompleted:

                case Workflow.InPersonConsulCompleted:

                    StatusTitle = "Virtual consultation completed. Please wait for the consultation to be finalised.";

                    Loading = true;

                    CanRefresh = true;

                    LoadPractitioner();

                    break;

                case Workflow.PractitionerAccepted:

                    StatusTitle = "Your consultation has been accepted. Please wait for the Doctor to start the virtual consultation.";

                    Loading = true;

                    CanRefresh = true;

                    LoadPractitioner();

                    break;

                // This is the only case here that does not set Loading itself, but
                // LoadPractitioner sets it, so the indicator also shows here.
                case Workflow.VCStarted:

                    StatusTitle = "The Doctor entered the virtual consultation room. Please join the Doctor.";

                    ButtonText = "Join Virtual Consultation";

                    CanRefresh = true;

                    LoadPractitioner();

                    break;



                // The online check runs only with autoOpen. Without it, the step only shows the
                // message and a Refresh button.
                case Workflow.AwaitingPractitionerAvailToStart:

                    StatusTitle = "Currently there are no doctors available. You will be notified once a doctor becomes available.";

                    ButtonText = "Refresh";

                    if (autoOpen)

                    {

                        var task = Task.Factory.StartNew(async () =>

                        {

                            await CheckOnlinePractitioners();

                        });

                    }

                    break;



                case Workflow.Awaitingtype:

                    // The work runs on a background task that is not awaited, so SetupScreen
                    // returns before the check or the payment setup finishes.
                    Task.Factory.StartNew(async () =>

                    {



                        // When nobody is online, CheckOnlinePractitioners has already tried to move
                        // the consultation to the waiting step. If it moved, the call here without
                        // autoOpen renders that step and does not start another check.
                        if (!await CheckOnlinePractitioners())

                        {

                            if (ConsultancyMetaData.WorkFlowId != Workflow.Awaitingtype)

                                SetupScreen();

                            return;

                        }



                        // Payment options come from the consultation type's methods for the
                        // current project, App.SelectedProjectId.
                        var type = await _repo.Database.GetWithChildrenAsync<ConsultationType>(ConsultancyMetaData.ConsultationTypeId);



                        var paymentMethods = type.ConsultationTypePaymentMethods.Where(o => o.ProjectId == App.SelectedProjectId);



                        // Any method other than NoPayment means payment is required. Example:
                        // ClientVoucher and CreditCard together set both flags and open nothing;
                        // CreditCard alone with autoOpen runs PeachPaymentCommand; no methods for
                        // the project, or only NoPayment, requests the consultation directly.
                        if (paymentMethods.Any(o => o.PaymentMethod != Repository.ConsultationTypePaymentMethod_PaymentMethod.NoPayment))

                        {

                            PaymentRequired = true;

                            StatusTitle = "Payment Required";

                            AllowVouchers = paymentMethods.Any(o => o.PaymentMethod == Repository.ConsultationTypePaymentMethod_PaymentMethod.ClientVoucher);

                            AllowCredit = paymentMethods.Any(o => o.PaymentMethod == Repository.ConsultationTypePaymentMethod_PaymentMethod.CreditCard);

                            if (autoOpen)

                            {

                                // When both methods are allowed the user must choose, so neither
                                // command runs on its own.
                                if (AllowVouchers && !AllowCredit)

                                    VoucherCommand.Execute(null);



                                if (AllowCredit && !AllowVouchers)

                                    PeachPaymentCommand.Execute(null);

                            }

                        }

                        else

                        {

                            await RequestVirtualConsultation();

                        }



                    });

                    break;

                // Any other step shows a generic loading state with refresh enabled.
                default:

                    StatusTitle = "Loading...";

                    CanRefresh = true;

                    Loading = true;

                    break;

            }

        }



        /// <summary>
        /// Asks the server how many practitioners are online for this consultation. A failed call
        /// shows a toast and returns 0, so it is handled exactly like nobody being online.
        /// </summary>
        private async Task<int> GetPractitionerOnlineCount()

        {

            var json = await _webApi.GetAsync<OnlinePractitionersJson>($"api/consultation/anyPractitionersOnlineForVC/{ConsultancyMetaData.Id}");

            if (json.Success)

            {

                return json.Data.Count;

            }

            else

            {

                UserDialogs.Instance.Toast("Could not connect");

                return 0;

            }

        }



        /// <summary>
        /// Returns true when at least one practitioner is online, after setting the title and the
        /// button label that ButtonCommand looks for. When none are online it pushes pending sync
        /// items, moves the consultation to the waiting step if it is not there yet, renders the
        /// result and returns false.
        /// </summary>
        private async Task<bool> CheckOnlinePractitioners()

        {

            ClearScreen();

            Loading = true;

            StatusTitle = "Checking for available doctors...";

            if (await GetPractitionerOnlineCount() == 0)

            {

                // Unprocessed sync items other than workflow-status updates are pushed before the
                // server is asked to change the workflow.
                var outstandingConsultationUploads =

                        await _repo.Database.Table<SyncAction>().Where(o => o.AffectedId == o.AffectedId && o.CustomSyncType != Constants.CustomSyncActions.UpdateWorkFlowStatus && !o.Processed).ToListAsync();



                if (outstandingConsultationUploads.Count > 0)

                {

                    await _sync.SyncData(outstandingConsultationUploads);

                }



                // The server is updated first; the local object and repository change only if the
                // post succeeds, so after a failure the step stays as it was.
                if (ConsultancyMetaData.WorkFlowId != Workflow.AwaitingPractitionerAvailToStart)

                {

                    var successUploaded = await _webApi.PostAsync<object>($"api/workflow/updateAutoWorkflow?consultationId={ConsultancyMetaData.Id}&workflowStatusId={Workflow.AwaitingPractitionerAvailToStart}", ConsultancyMetaData);



                    if (successUploaded.Success)

                    {

                        // Set on the object directly, not through the ConsultancyMetaData setter,
                        // so nothing re-renders here; the code below does the rendering.
                        ConsultancyMetaData.WorkFlowId = Workflow.AwaitingPractitionerAvailToStart;

                        await _repo.InsertOrUpdate(ConsultancyMetaData);

                    }

                }



                // SetupScreen is called without autoOpen. With autoOpen, the waiting step would
                // start another check and loop. If the step is still awaiting type, rendering it
                // again would also start another check, so the message is shown directly.
                if (ConsultancyMetaData.WorkFlowId != Workflow.Awaitingtype)

                    SetupScreen();

                else

                {

                    Loading = false;

                    StatusTitle = "Currently there are no doctors available. You will be notified once a doctor becomes available.";

                }

                return false;

            }



            StatusTitle = "Doctors are now available";

            ButtonText = "Request Virtual Consultation";

            Loading = false;



            return true;

        }



        /// <summary>
        /// Header and icon are set at once, and the name fills in when the background lookup
        /// finishes. A missing patient gives a single space, because both parts interpolate as
        /// empty.
        /// </summary>
        private void LoadPatient()

        {

            IconDisplayHeader = "Patient:";

            Icon = "patient_avatar";

            var task = Task.Factory.StartNew(async () =>

            {

                var patient = await _repo.Database.Table<Person>().Where(o => o.Id == ConsultancyMetaData.PatientId).FirstOrDefaultAsync();

                IconDisplayText = $"{patient?.FirstName} {patient?.LastName}";

            });

        }



        /// <summary>
        /// Without a PractitionerId the header shows with no name. Otherwise the person is looked
        /// up in the background, stored on ConsultancyMetaData.Practitioner and shown by name.
        /// Loading is set here and not cleared.
        /// </summary>
        private void LoadPractitioner()

        {

            IconDisplayHeader = "Assigned Doctor:";
            Icon = "dr_avatar";

            Loading = true;

            if (ConsultancyMetaData.PractitionerId.HasValue)

            {

                var task = Task.Factory.StartNew(async () =>

                {

                    ConsultancyMetaData.Practitioner = await _repo.Database.Table<Person>().Where(o => o.Id == ConsultancyMetaData.PractitionerId).FirstOrDefaultAsync();



                    if (ConsultancyMetaData.Practitioner != null)

                    {

                        IconDisplayText = $"{ConsultancyMetaData.Practitioner.FirstName} {ConsultancyMetaData.Practitioner.LastName}";

                    }

                });

            }

        }



        /// <summary>
        /// Moves the consultation to Booked on the server, then locally, renders that step and asks
        /// for camera and microphone access. If the post fails it returns false and shows Retry.
        /// </summary>
        private async Task<bool> RequestVirtualConsultation()
        {

            ClearScreen();
            StatusTitle = "Requesting virtual consultation...";
            Loading = true;

            // A consultation not yet created on the server is synced first, so the workflow update
            // has a server record to change.
            if (!ConsultancyMetaData.ServerCreated)
                await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?>() { ConsultancyMetaData.Id });



            var successUploaded = await _webApi.PostAsync<object>($"api/workflow/updateAutoWorkflow?consultationId={ConsultancyMetaData.Id}&workflowStatusId={Workflow.Booked}", ConsultancyMetaData);



            if (successUploaded.Success)
            { 
                ConsultancyMetaData.WorkFlowId = Workflow.Booked;


                await _repo.InsertOrUpdate(ConsultancyMetaData);

                SetupScreen(true);

                // Awaiting StartNew with an async lambda waits only until CheckPermissions reaches
                // its first incomplete await, so permission prompts may still be open when true is
                // returned.
                await Task.Factory.StartNew(async () =>
                {

                    await CheckPermissions();

                });

                return true;

            }



            StatusTitle = "Failed to request virtual consultation.";

            ShowRetry = true;
            return false;

        }
        /// <summary>
        /// Adds camera and microphone to the list if they are not granted and requests them in one
        /// call. Nothing is requested when both are already granted, and the outcome is not
        /// inspected.
        /// </summary>
        public async Task CheckPermissions()
        {
            List<Permission> permissionsToRequest = new List<Permission>();

            var cameraPermissionState = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (cameraPermissionState != PermissionStatus.Granted)
                permissionsToRequest.Add(Permission.Camera);

            var microphonePermissionState = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Microphone);
            if (microphonePermissionState != PermissionStatus.Granted)
                permissionsToRequest.Add(Permission.Microphone);

            if (permissionsToRequest.Count > 0)
                await CrossPermissions.Current.RequestPermissionsAsync(permissionsToRequest.ToArray());

        }

        /// <summary>
        /// Set only by sync events in _sync_OnSuccessProcess, from the communication status and the
        /// latest availability record.
        /// </summary>
        private bool _yourPractitionerNotAvailable;

        public bool YourPractitionerNotAvailable
        {
            get
            {
                return _yourPractitionerNotAvailable;
            }
            set
            {
                if (_yourPractitionerNotAvailable != value)
                {
                    _yourPractitionerNotAvailable = value;
                    RaisePropertyChanged(nameof(YourPractitionerNotAvailable));
                }
            }
        }

        /// <summary>
        /// Hides the retry button and repeats the Booked request; each get of this property returns
        /// a new Command.
        /// </summary>
        public Command RetryCommand =>

            new Command(async () =>

            {

                ShowRetry = false;

                await RequestVirtualConsultation();

            });



        /// <summary>
        /// Lowers the in-memory workflow id by one. Nothing is saved, and because the object is
        /// changed without going through the setter, the screen is not re-rendered.
        /// </summary>
        public Command PrevCommand =>

            new Command(() =>

            {

                ConsultancyMetaData.WorkFlowId--;

            });





        /// <summary>
        /// Same as PrevCommand, but one step up.
        /// </summary>
        public Command NextCommand =>

            new Command(() =>

            {

                ConsultancyMetaData.WorkFlowId++;

            });



        /// <summary>
        /// Builds a single sync item for this consultation, marked FromBroker and carrying both the
        /// short and the assembly-qualified type names, and hands it to the sync service between
        /// the two toasts.
        /// </summary>
        public Command RefreshCommand => new Command(

            async () =>

            {

                UserDialogs.Instance.Toast("Validating Status...");



                var sync = new SyncAction()

                {

                    FromBroker = true,

                    MobileDbType = typeof(Consultation).Name,

                    Type = typeof(Consultation).AssemblyQualifiedName,

                    AffectedId = ConsultancyMetaData.Id

                };

                await _sync.SyncData(new List<SyncAction>() { sync });



                UserDialogs.Instance.Toast("Status Validated");

            }

        );



        /// <summary>
        /// Prompts for a voucher code, prefilled with the user's newest stored voucher, and claims
        /// it on the server for this consultation. A valid voucher continues to
        /// RequestVirtualConsultation; an invalid one or a failed call keeps the voucher option on
        /// screen with an error; cancelling re-renders the step.
        /// </summary>
        public Command VoucherCommand =>

            new Command(

                async () =>

                {
                    ClearScreen();

                    StatusTitle = "Loading Vouchers...";
                    Loading = true;

                    try
                    {
                        // VoucherExecuting blocks a second prompt while one is open; the finally
                        // block clears it.
                        if (!VoucherExecuting)
                        {
                            VoucherExecuting = true;

                            var vouchers = await _repo.Database.Table<PersonVoucher>().Where(o => o.PersonId == _cred.UserId).ToListAsync();

                            // Picks the newest voucher by Datestamp. With none stored, VoucherCode
                            // keeps its earlier value.
                            if (vouchers.Count > 0)
                                VoucherCode = vouchers.OrderByDescending(o => o.Datestamp).FirstOrDefault().VoucherCode;

                            var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
                            {
                                Text = VoucherCode,
                                Message = "Please enter your voucher code",
                                Title = "Voucher Code Required",
                                OkText = "Claim",
                                CancelText = "Cancel"
                            });


                            if (result.Ok)
                            {


                                StatusTitle = "Validating Voucher...";

                                // The first value of the reply says whether the server accepted
                                // the voucher for this consultation.
                                var res = await _webApi.PostAsync<Tuple<bool, Guid?>>($"api/consultation/useVoucher/{ConsultancyMetaData.Id}/{result.Text}", null);

                                if (res.Success)
                                {
                                    if (res.Data.Item1)
                                    {

                                        await RequestVirtualConsultation();

                                    }
                                    else
                                    {
                                        // SetupScreen would clear the message again after its practitioner check.
                                        ClearScreen();
                                        PaymentRequired = AllowVouchers = true;
                                        StatusTitle = "Could not complete payment";
                                        StatusDetail = "Voucher is not valid";
                                        IsError = true;
                                    }
                                }

                                else
                                {

                                    // The server call failed: same layout as an invalid voucher,
                                    // but asking the user to try again.
                                    ClearScreen();
                                    PaymentRequired = AllowVouchers = true;

                                    StatusTitle = "Could not complete payment";

                                    StatusDetail = "Could not validate voucher, please try again";

                                    IsError = true;

                                }

                            }

                            else

                            {

                                // Prompt cancelled: re-render without autoOpen so the voucher
                                // prompt does not open again by itself.
                                SetupScreen();

                            }

                        }

                    }

                    catch (Exception ex)
                    {
                        throw ex;
                    }

                    finally

                    {

                        VoucherExecuting = false;

                    }

                });



        private string _voucherCode;

        public string VoucherCode

        {

            get => _voucherCode;

            set

            {

                if (_voucherCode != value)

                {

                    _voucherCode = value;

                    RaisePropertyChanged(nameof(VoucherCode));

                }

            }

        }



        private string _fee;

        public string Fee

        {

            get => _fee;

            set

            {

                if (_fee != value)

                {

                    _fee = value;

                    RaisePropertyChanged(nameof(Fee));

                }

            }

        }



        /// <summary>
        /// Card payment flow. It fetches the reserve fee, then registers a new card through an
        /// external checkout, opens a checkout for managing saved cards, or pre-authorises a chosen
        /// saved card directly. External checkouts end in _peachPayment_OnResult or
        /// _peachPayment_OnError; a direct pre-authorisation continues to
        /// RequestVirtualConsultation in this method.
        /// </summary>
        public Command PeachPaymentCommand =>

            new Command(async () =>

            {

                ClearScreen();

                AllowCredit = false;

                AllowVouchers = false;

                // PeachCommandExecuting blocks re-entry. It is reset in the finally block, and by
                // hand on the fee failure path, which runs before the try.
                if (PeachCommandExecuting)

                    return;



                PeachCommandExecuting = true;

                var t1 = DateTime.Now;

                StatusTitle = "Calculating fee...";

                Loading = true;



                if (!ConsultancyMetaData.ServerCreated)

                    await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?>() { ConsultancyMetaData.Id });



                // The fee is a decimal. It is shown with the 0.00 format, so 150 appears as R
                // 150.00, and it is also placed in the URLs of the following requests.
                var fee = await _webApi.GetAsync<decimal>($"api/consultation/getReserveFee/{ConsultancyMetaData.Id}");



                if (!fee.Success)

                {

                    SetupScreen();

                    StatusDetail = "Could not load consultation fee";

                    IsError = true;

                    PeachCommandExecuting = false;

                    return;

                }

                try

                {

                    Loading = false;



                    // Only successful card registrations of the current user count as saved cards.
                    var anyPeachUserRegistrations = await _repo.Database.Table<PeachUserRegistration>().Where(o => o.UserId == _cred.UserId && o.RegistrationSuccess == true).ToListAsync();



                    if (anyPeachUserRegistrations.Count == 0)

                    {

                        // No saved card: the user confirms the amount to be reserved before a card
                        // is registered.
                        var confirmPayment = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig() { Title = "No payment details stored", Message = $"R {fee.Data:0.00} will be reserved on your account. Would you like to continue?" });

                        if (!confirmPayment)

                        {

                            SetupScreen();

                            // This return is inside the try, so the finally block still clears
                            // PeachCommandExecuting.
                            return;

                        }

                        Loading = true;

                        // The server prepares a registration and an initial payment; the
                        // registration's CheckoutId becomes the id that the checkout handlers
                        // match.
                        var res = await _webApi.GetAsync<Tuple<PeachUserRegistration, PeachPayment>>($"api/peachPaymentsHelper/registerAndInitialPay/{fee.Data}/{ConsultancyMetaData.Id}");

                        if (res.Success)

                        {

                            _checkOutId = res.Data.Item1.CheckoutId;

                            NavigatedExternallyForFiles = true;

                            // Both records are marked as server-created before they are saved
                            // locally.
                            res.Data.Item1.ServerCreated = true;

                            await _repo.InsertOrUpdate(res.Data.Item1);

                            NavigatedExternallyForFiles = true;

                            StatusTitle = $"Waiting for payment to complete...";

                            res.Data.Item2.ServerCreated = true;

                            AllowCredit = true;

                            await _repo.InsertOrUpdate(res.Data.Item2);

                            peachPaymentId = res.Data.Item2.Id;

                            // From here on, ViewIsAppearing will not reload while this checkout is
                            // open.
                            checkoutInProgress = true;



                            // On iOS the checkout is started through the main thread; on other
                            // platforms it starts from the current context.
                            if (DeviceInfo.Platform == DevicePlatform.iOS)

                            {

                                MainThread.BeginInvokeOnMainThread(() =>

                                {

                                    _peachPayment.ProcessCheckout(_checkOutId);

                                });

                            }

                            else

                            {

                                _peachPayment.ProcessCheckout(_checkOutId);



                            }

                        }

                        else

                        {

                            SetupScreen();

                        }

                    }

                    else

                    {

                        var confirmAmount = await UserDialogs.Instance.ConfirmAsync($"R {fee.Data:0.00} will be reserved on your account. Would you like to continue?", "Consultation Amount", "Continue");



                        if (confirmAmount)

                        {

                            Loading = true;

                            // multiple payment options exists we need to get the one the user wants

                            Dictionary<string, string> savedPaymentMethods = new Dictionary<string, string>();


                            // Builds one entry per display label, made of the masked last four
                            // digits and the expiry month and year; when several registrations
                            // share a label, the newest RegistrationId is kept. Entries are sorted
                            // newest first before the dictionary is built. Example: two
                            // registrations with the same last four and expiry become one entry
                            // pointing at the later registration.
                            var dicSavedOptions = anyPeachUserRegistrations

                                .Select(i => new { Display = $"************{i.Last4Digits} (Expiry {i.CardExpiryDate.Value.ToString("MM/yyyy")})", i.RegistrationId, i.Datestamp })

                                .GroupBy(o => o.Display)

                                .Select(o => new
                                {
                                    Display = o.Key,
                                    RegistrationId = o.OrderByDescending(z => z.Datestamp).First().RegistrationId,
                                    Datestamp = o.OrderByDescending(z => z.Datestamp).First().Datestamp
                                })

                                .OrderByDescending(o => o.Datestamp)

                                .ToDictionary(i => i.Display, o => o.RegistrationId);
                    
                            var availableOptions = dicSavedOptions.Select(o => o.Key).ToList();

                            // An extra choice is added; no card label can equal it, because every
                            // card label starts with asterisks.
                            availableOptions.Add("Manage Payment Options");



                            var paymentOption = await UserDialogs.Instance.ActionSheetAsync("Payment Options", "Cancel", null, null, availableOptions.ToArray()); ;



                            // An empty answer re-renders the step.
                            if (string.IsNullOrEmpty(paymentOption))

                            {

                                SetupScreen();

                            }

                            else if (paymentOption == "Manage Payment Options")

                            {

                                StatusTitle = "Loading Payment Options , please wait...";



                                // Manage option: the server opens a checkout for the user's
                                // registered cards. In this branch the checkout id comes from the
                                // payment record, not from the registration.
                                var res = await _webApi.GetAsync<Tuple<PeachUserRegistration, PeachPayment>>($"api/peachPaymentsHelper/registeredPay/{fee.Data}/{ConsultancyMetaData.Id}");



                                if (res.Success)

                                {

                                    _checkOutId = res.Data.Item2.CheckOutId;

                                    NavigatedExternallyForFiles = true;

                                    res.Data.Item1.ServerCreated = true;

                                    await _repo.InsertOrUpdate(res.Data.Item1);

                                    NavigatedExternallyForFiles = true;



                                    AllowCredit = true;

                                    res.Data.Item2.ServerCreated = true;

                                    await _repo.InsertOrUpdate(res.Data.Item2);

                                    peachPaymentId = res.Data.Item2.Id;

                                    checkoutInProgress = true;



                                    if (DeviceInfo.Platform == DevicePlatform.iOS)

                                    {

                                        MainThread.BeginInvokeOnMainThread(() =>

                                        {

                                            _peachPayment.ProcessCheckout(_checkOutId);

                                        });

                                    }

                                    else

                                    {

                                        _peachPayment.ProcessCheckout(_checkOutId);



                                    }

                                }

                                else

                                {

                                    SetupScreen();

                                }

                            }

                            else if (dicSavedOptions.ContainsKey(paymentOption))

                            {

                                StatusTitle = $"Reserving R {fee.Data:0.00} on {paymentOption}, please wait...";



                                // Saved card: the fee is pre-authorised against the registration
                                // id looked up by the exact label the user picked.
                                var res = await _webApi.PostAsync<PeachPayment>($"api/peachPaymentsHelper/reqPreAuthPayment/{fee.Data}/{ConsultancyMetaData.Id}/{dicSavedOptions[paymentOption]}", null);



                                if (res.Success)

                                {

                                    res.Data.ServerCreated = true;

                                    await _repo.InsertOrUpdate(res.Data);



                                    // A null PaymentSuccess counts as failure through
                                    // GetValueOrDefault.
                                    if (!res.Data.PaymentSuccess.GetValueOrDefault())

                                    {

                                        SetupScreen();

                                        StatusTitle = "Payment could not be completed";

                                        StatusDetail = res.Data.ResultCodeDescription;

                                        IsError = true;

                                    }

                                    else

                                    {

                                        await RequestVirtualConsultation();

                                    }

                                }

                                else

                                {

                                    SetupScreen();

                                    StatusDetail = "Payment could not be completed";

                                    IsError = true;

                                }

                            }

                            else

                            {

                                // Any other answer, such as the cancel button's text, re-renders
                                // the step.
                                SetupScreen();

                            }

                        }

                        else

                        {

                            SetupScreen();

                        }

                    }

                }

                catch (Exception ex)

                {

                    throw ex;

                }

                finally

                {

                    PeachCommandExecuting = false;

                }

            });



        private bool _voucherExecuting;

        public bool VoucherExecuting

        {

            get => _voucherExecuting;

            set

            {

                if (_voucherExecuting != value)

                {

                    _voucherExecuting = value;

                    RaisePropertyChanged(nameof(VoucherExecuting));

                }

            }

        }



        private bool _peachCommandExecuting;

        public bool PeachCommandExecuting

        {

            get => _peachCommandExecuting;

            set

            {

                if (_peachCommandExecuting != value)

                {

                    _peachCommandExecuting = value;

                    RaisePropertyChanged(nameof(PeachCommandExecuting));

                }

            }

        }



        /// <summary>
        /// Cached command. On the main thread it resolves the video call provider from the
        /// container, initialises it with the consultation id as a string and starts it.
        /// </summary>
        private ICommand _recallCommand = null;

        public ICommand RecallCommand =>

            _recallCommand ?? (_recallCommand = new Command(() =>

            {

                Device.BeginInvokeOnMainThread(() =>

                {

                    var vcProvider = FreshIOC.Container.Resolve<IVideoCallProvider>();

                    vcProvider.Initialise(new object[] { ConsultancyMetaData.Id.ToString() });

                    vcProvider.Start();

                });

            }));





        /// <summary>
        /// Cancels after the user confirms. A consultation already on the server is cancelled there
        /// first and is cancelled locally only if that succeeds; one never sent to the server is
        /// cancelled locally without any call.
        /// </summary>
        private ICommand _cancelCommand = null;



        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new Command(async () =>
                {
                    if (ConsultancyMetaData == null)
                        return;

                    var confirm = await UserDialogs.Instance.ConfirmAsync("Are you sure you would like to cancel?", "Cancel Consultation");

                    if (!confirm)
                        return;


                    UserDialogs.Instance.ShowLoading("Cancelling...");

                    bool cancelled = true;

                    if (ConsultancyMetaData.ServerCreated)
                    {

                        var successUploaded = await _webApi.PostAsync<object>($"api/workflow/updateAutoWorkflow?consultationId={ConsultancyMetaData.Id}&workflowStatusId={Workflow.Cancelled}", ConsultancyMetaData);

                        if (successUploaded.Success)
                            ConsultancyMetaData.WorkFlowId = Workflow.Cancelled;
                        else
                        {
                            // The failure text prefers the response data, then the error string;
                            // the loading dialog is hidden before the toast.
                            var reason = "";
                            if (successUploaded.Data != null)
                                reason = successUploaded.Data.ToString();
                            else
                                reason = successUploaded.Error;
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Toast(reason);
                        }
                        cancelled = successUploaded.Success;
                    }
                    if (cancelled)
                    {

                        // WorkFlowId is set on the object, so the setter does not re-render; the
                        // message sent below carries the patient and consultation ids.
                        ConsultancyMetaData.WorkFlowId = Workflow.Cancelled;

                        await _repo.InsertOrUpdate(ConsultancyMetaData);
                        UserDialogs.Instance.HideLoading();

                        UserDialogs.Instance.Toast("Virtual consultation has been cancelled");

                        MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(ConsultancyMetaData.PatientId, ConsultancyMetaData.Id, null, null, null, null));
                    }
                });
                return _cancelCommand;
            }
        }


            private ICommand _createNewConsultationCommand = null;

                public ICommand CreateNewConsultationCommand =>

                    _createNewConsultationCommand ?? (_createNewConsultationCommand = new Command(async () =>



                    {



                        await CreateNewConsultation();



                    }));





        private ICommand _requestChatCommand = null;

        /// <summary>
        /// Resolves the video call provider and passes the current consultation id to its
        /// text-consultation request, with a null sender.
        /// </summary>
        public ICommand RequestChatCommand =>

            _requestChatCommand ?? (_requestChatCommand = new Command(async () =>

            {

                var xx = FreshIOC.Container.Resolve<IVideoCallProvider>();

                xx.OnRequestTextConsultation(null, CurrentConsultationId);

            }));





        /// <summary>
        /// Action of the main status button. In the waiting step the label decides what happens,
        /// and SetupScreen(true) then runs the next check or payment step. In every other step the
        /// button sends the patient and consultation message.
        /// </summary>
        private ICommand _buttonCommand = null;

        public ICommand ButtonCommand

        {

            get

            {

                return _buttonCommand ?? (_buttonCommand = new Command(async () =>

                 {

                     switch (ConsultancyMetaData.WorkFlowId)

                     {

                         case Workflow.AwaitingPractitionerAvailToStart:



                             // Example: the online check found two practitioners, so the label
                             // matches; the consultation moves to awaiting-type and
                             // SetupScreen(true) checks again, then sets up payment. With the
                             // label Refresh, SetupScreen(true) in the waiting step only starts a
                             // new check.
                             if (ButtonText == "Request Virtual Consultation")

                             {

                                 var successUploaded = await _webApi.PostAsync<object>($"api/workflow/updateAutoWorkflow?consultationId={ConsultancyMetaData.Id}&workflowStatusId={Workflow.Awaitingtype}", ConsultancyMetaData);

                                 // If the post fails the step stays waiting, and SetupScreen(true)
                                 // below starts another check.
                                 if (successUploaded.Success)

                                 {

                                     ConsultancyMetaData.WorkFlowId = Workflow.Awaitingtype;

                                     await _repo.InsertOrUpdate(ConsultancyMetaData);

                                 }

                             }



                             SetupScreen(true);



                             break;

                         default:

                             MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(ConsultancyMetaData.PatientId, ConsultancyMetaData.Id, null, null, null, null));

                             break;

                     }

                 }));

            }

        }



        /// <summary>
        /// Requests camera access if it is not granted, and returns true whatever the outcome.
        /// </summary>
        private async Task<bool> CheckCameraPermission()
        {

            var requiredPermissions = new List<Permission>()

            {

                Permission.Camera

            };



            var permissionsRequestAccess = new List<Permission>();



            foreach (Permission permission in requiredPermissions)

            {

                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

                if (permissionStatus != PermissionStatus.Granted)

                    permissionsRequestAccess.Add(permission);

            }



            if (permissionsRequestAccess.Count > 0)

            {

                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);

            }



            return true;

        }

        private string _uploadProgress;
        public string UploadProgress
        {
            get => _uploadProgress;

            set
            {
                if (_uploadProgress != value)
                {
                    _uploadProgress = value;
                    RaisePropertyChanged(nameof(UploadProgress));
                }
            }
        }

        private ICommand _joinConferenceCommand = null;

        /// <summary>
        /// Both join commands send the same message with the patient and consultation ids; nothing
        /// here tells video and text apart.
        /// </summary>
        public ICommand JoinConferenceCommand =>

                _joinConferenceCommand ?? (_joinConferenceCommand = new Command(async () =>



                {

                    MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(ConsultancyMetaData.PatientId, ConsultancyMetaData.Id, null, null, null, null));



                }));



        private ICommand _joinTextCommand = null;

        public ICommand JoinTextCommand =>

            _joinTextCommand ?? (_joinTextCommand = new Command(async () =>



            {

                MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(ConsultancyMetaData.PatientId, ConsultancyMetaData.Id, null, null, null, null));

            }));





        /// <summary>
        /// Icon, header and text are cleared by SetupScreen and filled in by LoadPatient or
        /// LoadPractitioner.
        /// </summary>
        private string _iconDisplayText;

        public string IconDisplayText

        {

            get => _iconDisplayText;

            set

            {

                if (_iconDisplayText != value)

                {

                    _iconDisplayText = value;

                    RaisePropertyChanged(nameof(IconDisplayText));

                }

            }

        }



        private string _iconDisplayHeader;

        public string IconDisplayHeader

        {

            get => _iconDisplayHeader;

            set

            {

                if (_iconDisplayHeader != value)

                {

                    _iconDisplayHeader = value;

                    RaisePropertyChanged(nameof(IconDisplayHeader));

                }

            }

        }



        private string _icon;

        public string Icon

        {

            get => _icon;

            set

            {

                if (_icon != value)

                {

                    _icon = value;

                    RaisePropertyChanged(nameof(Icon));

                }

            }

        }

    }

}
