/*
 * Drives the screen where a user builds and submits a virtual consultation: a draft record with
 * symptom text, pictures, one video and one voice note, then a fee reservation and a status change
 * on the server. Each time the page appears, setup runs off the UI thread to load or reuse the
 * draft, its attached media and the family members who can be named as the patient. Confirming
 * fetches the fee, saves the draft, posts it to the server once and syncs it. It then takes
 * payment either directly with a saved card or through a hosted checkout, whose outcome arrives
 * later on the payment result event. NavigatedExternallyForFiles, checkoutInProgress, _checkOutId
 * and BusyUploading are shared by these paths and decide how leaving the page treats the draft. A
 * successful payment leads to RequestVideo, which submits the request and replaces this page with
 * the status page.
 */
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.PageModels;
using Torretec.Interfaces;
using Plugin.Geolocator.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Permission = Plugin.Permissions.Abstractions.Permission;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Repository.Models.BackendModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using DorveLor.Bootstrap.Constants;
using System.IO;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Permissions;
using Acr.UserDialogs;
using Torretec.Common.MessagingCenterMessages;
using Torretec.Common.Models;
using Torretec.Common.Sync;
using Plugin.LocalNotifications;
using Device = Xamarin.Forms.Device;
using MediaFile = Plugin.Media.Abstractions.MediaFile;
using Position = Plugin.Geolocator.Abstractions.Position;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// The container resolves this page model with all its services. The payment result and error
    /// handlers are attached once per instance, in the constructor.
    /// </summary>
    public class NewConsultationPageModel : FreshBasePageModel
    {
        private IShellMasterDetailContainer _shell;
        private readonly IMediaProvider _MediaProvider;
        private readonly IMobileHelper _mobileHelper;
        private IRepoService<SQLiteAsyncConnection> _repo;
        private IAudioService _audio;
        /// <summary>
        /// True once a hosted checkout path has been entered and its result is still awaited. When
        /// CapturePayment returns null, ConfirmConsultancyRequest reads this flag to stay silent
        /// instead of showing a payment-required alert.
        /// </summary>
        private bool checkoutInProgress = false;
        private IWebApiComms _webApi;
        private readonly ISyncDataProvider<SyncAction> _sync;
        private readonly IPeachPayment _peachPayment;
        private readonly DorveLor.Providers.Interfaces.ISelectedUser _selectedUser;
        /// <summary>
        /// Holds the id passed to ProcessCheckout. It is non-empty only between opening a checkout
        /// and handling its result or error, and the result handler ignores events while it is
        /// empty.
        /// </summary>
        private string _checkOutId;
        private ICredentialService _cred;
        private DorveLor.Providers.Interfaces.ICyvovanRepo _cyvovanRepo;
        /// <summary>
        /// Name of the .wav file the recorder is currently set up to write, a fresh Guid each time.
        /// The stored voice note document keeps its own copy in DocumentName and FilePath.
        /// </summary>
        public string AudioFileName;
        /// <summary>
        /// Raised before leaving for the camera, gallery or checkout, and cleared after setup or
        /// payment handling. ViewIsDisappearing saves the draft unchanged while it is true, and
        /// SetupConsultation passes it to the repo.
        /// </summary>
        private bool _navigatedExternallyForFiles;
        /// <summary>
        /// Message shown with the busy overlay. Each step of setup, payment and upload overwrites
        /// it.
        /// </summary>
        private string loadingText;

        /// <summary>
        /// Like the other bindable properties below, it raises a change notification only when the
        /// value actually changes.
        /// </summary>
        public bool NavigatedExternallyForFiles
        {
            get => _navigatedExternallyForFiles;
            set
            {
                if (_navigatedExternallyForFiles == value) return;
                _navigatedExternallyForFiles = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// All dependencies come from the container. The payment result and error handlers attached
        /// here fire for any checkout opened through the same payment service instance.
        /// </summary>
        public NewConsultationPageModel(IShellMasterDetailContainer shell,
            IMediaProvider MediaProvider,
            IMobileHelper mobileHelper, 
            IRepoService<SQLiteAsyncConnection> repo, 
            IWebApiComms webApi,
            IAudioService audio, ICredentialService cred, ISyncDataProvider<SyncAction> sync,
            IPeachPayment peachPayment, DorveLor.Providers.Interfaces.ISelectedUser selectedUser,
            DorveLor.Providers.Interfaces.ICyvovanRepo cyvovanRepo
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
            _cyvovanRepo = cyvovanRepo;

            _peachPayment.OnError += _peachPayment_OnError;
            _peachPayment.OnResult += _peachPayment_OnResult;
        }

        /// <summary>
        /// Hooks sync completion so practitioner availability and the family list refresh when the
        /// matching custom sync actions succeed.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            // Each call to Init adds another handler to the shared sync provider; handlers are
            // never removed here.
            _sync.OnSuccessProcess += async (object sender, ISuccessProcessParams par) =>
            {
                if (par.Type == DorveLor.Bootstrap.Constants.Constants.CustomSyncActions.LatestUserAvailabilityHistory)
                    await PractitionerAvailableStatus();

                if (par.Type == DorveLor.Bootstrap.Constants.Constants.CustomSyncActions.FamilyMembers)
                    await LoadFamilyMembers();
            };
        }

        /// <summary>
        /// Runs every time the page becomes visible, including returns from the camera, gallery and
        /// checkout, which is why setup consults NavigatedExternallyForFiles.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Without internet only an alert is shown; the setup below still runs.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                UserDialogs.Instance.Alert("For a virtual consultation you require an internet connection", "Internet connection required");
            }


            // Returning here also skips the family reload, so a return from the checkout while
            // payment is being validated leaves the page as it is.
            if (BusyUploading)
                return;

             // Setup runs off the UI thread; BusyUploading guards against rerunning it while an
             // upload or setup is in progress.
             Task.Run(async () =>
             {
                 // SetupConsultation assigns ConsultancyMetaData and CurrentConsultationId, which
                 // every command and loader reads afterwards, so it runs first.
                 await SetupConsultation();
                 await PractitionerAvailableStatus();
                 // The local Person table is read right after this, so the family list reflects
                 // what is already stored. The handler added in Init reloads the list when a
                 // FamilyMembers sync succeeds.
                 _repo.TriggerBackgroundSync();
                 await LoadFamilyMembers();

                 // A patient already picked is kept across reappearances; otherwise the first
                 // family entry is used.
                 if (String.IsNullOrEmpty(SelectedPatientFamilyId))
                     SelectedPatientFamilyId = PatientFamily.FirstOrDefault()?.Id;
             });

        }

        /// <summary>
        /// Builds the patient picker from people sharing the current person's family id; a null or
        /// empty family id yields no matches, and the current person is then added alone. Any
        /// failure, including a missing current person, leaves the list unchanged.
        /// </summary>
        private async Task LoadFamilyMembers()
        {
            try
            {
                // The current person is looked up by the id held in _selectedUser, not by the
                // signed-in user id, so the family can belong to a selected profile.
                var currentPerson = await _repo.Database.Table<Person>().Where(o => o.Id == _selectedUser.SelectedPersonId).FirstOrDefaultAsync();
                // The list is sorted by DisplayName, while each label is built as first name then
                // last name, and each id is the person's Guid as a string so it can be compared
                // with SelectedPatientFamilyId. Example: a parent and two children sharing one
                // family id give three entries, the current person among them.
                var familyList = (await _repo.Database.Table<Person>().Where(o =>
                    o.PatientFamilyId == currentPerson.PatientFamilyId && 
                    currentPerson.PatientFamilyId != null &&
                    currentPerson.PatientFamilyId != Guid.Empty).OrderBy(o => o.DisplayName).ToListAsync()).Select(o => new ControlLookup(o.Id.ToString(), o.FirstName + " " + o.LastName)).ToList();

                // The current person is inserted first when not already in the family, with the
                // name as last then first.
                if(familyList.FirstOrDefault(o => o.Id == currentPerson.Id.ToString()) == null)
                    familyList.Insert(0, new ControlLookup(currentPerson.Id.ToString(), currentPerson.LastName + " " + currentPerson.FirstName));

                // The collection and selection are bound properties, so they are changed on the
                // main thread; this method itself can run on a Task.Run worker.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The collection is replaced only when its size changes, so edits that
                        // keep the count are not shown until it changes.
                        if(PatientFamily.Count != familyList.Count)
                            PatientFamily = new ObservableCollection<ControlLookup>(familyList);

                        // The selection falls back in order: keep the current choice if it is
                        // still listed, else the current person's entry, else the signed-in user's
                        // id. Example: a chosen id that is no longer in the list moves the
                        // selection to the current person.
                        SelectedPatientFamilyId = PatientFamily.FirstOrDefault(o => o.Id == SelectedPatientFamilyId)?.Id ?? PatientFamily.FirstOrDefault(o => o.Id == currentPerson.Id.ToString())?.Id ?? _cred.UserId.ToString();
                    }
                    catch
                    {
                        // ignored
                    }
                });
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Sets fixed values with no lookup or await. PractitionerAvailableCommand words its alert
        /// from PractitionerAvailable.
        /// </summary>
        private async Task PractitionerAvailableStatus()
        {
            PractitionerAvailable = false;
            PractitionerAvailableText = "Doctors Panel is currently available";
        }

        public string LoadingText
        {
            get => loadingText;
            set
            {
                if (string.Equals(loadingText, value, StringComparison.Ordinal)) return;
                loadingText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Asks for microphone access only when the current status is not Granted. The request's
        /// answer is not read and the method returns true either way, so AddVoiceNote carries on
        /// regardless of the outcome.
        /// </summary>
        private async Task<bool> CheckMicrophonePermission()
        {
            var requiredPermissions = new List<Permission> { Permission.Microphone };
            var permissionsRequestAccess = new List<Permission>();

            foreach (var permission in requiredPermissions)
            {
                var permissionStatus =
                    await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
                if (permissionStatus != PermissionStatus.Granted)
                    permissionsRequestAccess.Add(permission);
            }

            if (permissionsRequestAccess.Count > 0)
            {
                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Microphone);
            }

            return true;
        }

        /// <summary>
        /// Same pattern as the microphone check, for the camera. It runs before both video capture
        /// and the gallery page.
        /// </summary>
        private async Task<bool> CheckCameraPermission()
        {
            var requiredPermissions = new List<Permission> { Permission.Camera};
            var permissionsRequestAccess = new List<Permission>();

            foreach (var permission in requiredPermissions)
            {
                var permissionStatus =
                    await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
                if (permissionStatus != PermissionStatus.Granted)
                    permissionsRequestAccess.Add(permission);
            }

            if (permissionsRequestAccess.Count > 0)
            {
                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
            }

            return true;
        }

        /// <summary>
        /// Id of the draft being edited. The media loaders filter consultation cabinet rows by it.
        /// </summary>
        private Guid? _currentConsultationId;
        private bool _busyUploading;

        /// <summary>
        /// Compares through the getter. A change from null to a Guid, or between Guids, raises one
        /// notification.
        /// </summary>
        public Guid? CurrentConsultationId
        {
            get => _currentConsultationId;
            set
            {
                if (Nullable.Equals(CurrentConsultationId, value)) return;
                _currentConsultationId = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Must run before any command touches ConsultancyMetaData. BusyUploading stays true during
        /// the run, so an appearance in the meantime does not start a second setup.
        /// </summary>
        private async Task SetupConsultation()
        {
            BusyUploading = true;
            LoadingText = "Loading...";

            // The repo decides whether to reuse an existing consultation; its second value says
            // whether attached files should be reloaded. Passing NavigatedExternallyForFiles lets
            // a return from the camera or checkout keep the current draft.
            var setupResult = await _cyvovanRepo.SetupConsultation(_selectedUser, NavigatedExternallyForFiles);
            // Item1 is the consultation to edit. Its Id becomes CurrentConsultationId, which the
            // loaders query by, so this assignment has to come before LoadDocuments.
            ConsultancyMetaData = setupResult.Item1;
            CurrentConsultationId = ConsultancyMetaData.Id;

            // When Item2 is false, the media properties are left as they were in memory.
            if (setupResult.Item2)
                await LoadDocuments();

            // Here PictureCount follows the loaded list; ReverseInit sets it from the gallery
            // result instead.
            PictureCount = ConsultancyPictureFiles.Count;
           
            // Cleared after setup so a later plain exit is treated as leaving the page.
            NavigatedExternallyForFiles = false;
            BusyUploading = false;
        }

        /// <summary>
        /// Each loader runs its own query over the same consultation rows. The true result is not
        /// read by SetupConsultation.
        /// </summary>
        private async Task<bool> LoadDocuments()
        {
            // load current pics
            await LoadPictures();

            // get video
            await LoadVideo();

            // load voice note
            await LoadVoiceNote();

            return true;
        }

        /// <summary>
        /// All three loaders read the same consultation-linked cabinet rows and tell media apart by
        /// the DocumentName prefix given when files are added.
        /// </summary>
        private async Task<bool> LoadPictures()
        {
            // Only consultation-level rows are read, meaning the child rows that
            // CreateDigitalCabinet writes with ReferenceTableName "Consultation" and the
            // consultation's id as ReferenceId.
            var pictures =
                await _repo.Database.GetAllWithChildrenAsync<DigitalCabinet>(o =>
                    o.ReferenceId == CurrentConsultationId &&
                    o.ReferenceTableName == "Consultation", false);

            // The whole collection is replaced, so the binding sees a single change, and rows
            // without a document are dropped. Example: rows named Picture_a.jpg, Picture_b.jpg and
            // VoiceNote_x.wav give a collection of two.
            ConsultancyPictureFiles =
                new ObservableCollection<DigitalCabinet>(pictures.Where(o =>
                    o.DigitalCabinetDocument != null && o.DigitalCabinetDocument.DocumentName.StartsWith("Picture")));

            return true;
        }

        /// <summary>
        /// When no voice note row exists, ConsultancyVoiceNoteFile keeps whatever it held before.
        /// It is not reset to a placeholder.
        /// </summary>
        private async Task<bool> LoadVoiceNote()
        {
            var pictures =
                await _repo.Database.GetAllWithChildrenAsync<DigitalCabinet>(o =>
                    o.ReferenceId == CurrentConsultationId &&
                    o.ReferenceTableName == "Consultation", false);

            var filtered = pictures.Where(o =>
                o.DigitalCabinetDocument != null && o.DigitalCabinetDocument.DocumentName.StartsWith("VoiceNote")).ToList();

            // Only the first matching voice note or video is used; earlier ones stay stored but
            // hidden.
            if (filtered.Count > 0)
                ConsultancyVoiceNoteFile = filtered.First();

            return true;
        }

        /// <summary>
        /// A video row is one whose DocumentName starts with "Video", as AddVideo names it. With
        /// none, ConsultancyVideoFile is left unchanged.
        /// </summary>
        private async Task<bool> LoadVideo()
        {
            var pictures =
                await _repo.Database.GetAllWithChildrenAsync<DigitalCabinet>(o =>
                    o.ReferenceId == CurrentConsultationId &&
                    o.ReferenceTableName == "Consultation", false);

            var filtered = pictures.Where(o =>
                o.DigitalCabinetDocument != null && o.DigitalCabinetDocument.DocumentName.StartsWith("Video")).ToList();

            if (filtered.Count > 0)
                ConsultancyVideoFile = filtered.First();

            return true;
        }

        /// <summary>
        /// Builds a fresh draft owned by the signed-in user, saves it, and resets the media and
        /// recording display so nothing from the previous draft stays bound.
        /// </summary>
        private async Task<bool> CreateNewConsultation()
        {
            // A fresh draft drops any pending checkout state from an earlier attempt.
            checkoutInProgress = false;

            // Onset and consultation date both start at the current time, and the symptom period
            // unit defaults to "Days".
            var newConsultancy = new Consultation
            {
                WorkFlowId = (int)Repository.Constants.WorkFlowStatuses.Draft,
                OnsetDate = DateTime.Now,
                SymptonPeriod = "Days",
                UserId = _cred.UserId,
                ConsultationDate = DateTime.Now
            };

            await _repo.InsertOrUpdate(newConsultancy);

            // CurrentConsultationId is set before the bound properties, so the loaders and
            // commands already see the new id.
            CurrentConsultationId = newConsultancy.Id;
            // The bound properties are reset on the main thread. The empty DigitalCabinet objects
            // have no document, so the next capture creates a new one instead of updating an old
            // one.
            Device.BeginInvokeOnMainThread(() =>
            {

                ConsultancyMetaData = newConsultancy;
                ConsultancyVideoFile = new DigitalCabinet();
                ConsultancyVoiceNoteFile = new DigitalCabinet();
                ConsultancyPictureFiles = new ObservableCollection<DigitalCabinet>();

                RecordingStatus = "";
                RecordingStateImage = "microphone_record.png";

            });
            return true;
        }

        /// <summary>
        /// Returns null when the user declines, picks nothing, or the server call fails; otherwise
        /// the local payment id and whether funds were already reserved. For the hosted checkout
        /// paths the flag is the server's value at creation time, before the user has paid.
        /// </summary>
        private async Task<Tuple<Guid?, bool>> CapturePayment(decimal amount)
        {
            DateTime cardValidity = DateTime.Now.AddMonths(1);

            // Only successful registrations of the signed-in user count, and whether any exist
            // picks between the new-card path and the saved-card choice below.
            var anyPeachUserRegistrations = await _repo.Database.Table<PeachUserRegistration>().Where(o => o.UserId == _cred.UserId && o.RegistrationSuccess == true).ToListAsync();

            // With no successful card registration on this device, a new card is registered and
            // charged through the hosted checkout.
            if (anyPeachUserRegistrations.Count == 0)
            {
                LoadingText = "Capturing payment info";

                var confirmPayment = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = $"No payment details stored",
                    Message = $"R {amount:0.00} will be reserved on your account. Would you like to continue?."
                });

                if (!confirmPayment)
                {
                    return null;
                }

                checkoutInProgress = true;
                // The server prepares registration and first payment in one call for this amount
                // and consultation id. It returns a registration carrying the checkout id and a
                // payment record.
                var peachUserRegistration =
                    await _webApi.GetAsync<Tuple<PeachUserRegistration, PeachPayment>>(
                        $"api/peachPaymentsHelper/registerAndInitialPay/{amount}/{ConsultancyMetaData.Id}", useApi: false);

                if (peachUserRegistration.Success)
                {
                    _checkOutId = peachUserRegistration.Data.Item1.CheckoutId;
                    // Rows returned by the server are flagged ServerCreated before they are saved
                    // locally, the same flag that keeps the consultation from being posted again.
                    peachUserRegistration.Data.Item1.ServerCreated = true;
                    // Set before the checkout opens so leaving the page for the payment screen
                    // saves the draft instead of marking it dead.
                    NavigatedExternallyForFiles = true;
                    await _repo.InsertOrUpdate(peachUserRegistration.Data.Item1);
                    // The overlay is cleared before the checkout screen opens; the result handler
                    // sets it again while it validates.
                    BusyUploading = false;

                    checkoutInProgress = true;
                    NavigatedExternallyForFiles = true;

                    // On iOS the checkout is presented from the main thread; elsewhere it is
                    // started directly from the current context.
                    if (Device.RuntimePlatform == Device.iOS)
                        MainThread.BeginInvokeOnMainThread(
                            () => { _peachPayment.ProcessCheckout(_checkOutId); });
                    else _peachPayment.ProcessCheckout(_checkOutId);

                    // The payment record is stored after ProcessCheckout is called. On iOS the
                    // checkout itself may still be queued on the main thread at this point.
                    peachUserRegistration.Data.Item2.ServerCreated = true;
                    await _repo.InsertOrUpdate(peachUserRegistration.Data.Item2);
                    return new Tuple<Guid?, bool>(peachUserRegistration.Data.Item2.Id,
                        peachUserRegistration.Data.Item2.PaymentSuccess.GetValueOrDefault());
                }

                BusyUploading = false;
                return null;
            }

            // With saved cards, the amount is confirmed first; declining falls through to the
            // final null return.
            var confirmAmount = await UserDialogs.Instance.ConfirmAsync($@"R {amount:0.00} will be reserved on your account. Would you like to continue?", "Consultation Amount", "Continue");

            if (confirmAmount)
            {
                var savedPaymentMethods = new Dictionary<string, string>();


                // Cards are grouped by masked number and expiry so a card registered twice shows
                // once, keeping the newest registration id; options are listed newest first.
                // Example: two registrations of ************1234 (Expiry 05/2026) become one entry
                // mapped to the later RegistrationId. CardExpiryDate is read with .Value, so a
                // registration without an expiry throws here.
                var dicSavedOptions = anyPeachUserRegistrations.Select(i => new { RegistrationId = i.RegistrationId, Display = $@"************{ i.Last4Digits} (Expiry {i.CardExpiryDate.Value.ToString("MM/yyyy") })", Datestamp = i.Datestamp }).GroupBy(o => o.Display).Select(o => new { Display = o.Key, RegistrationId = o.OrderByDescending(z => z.Datestamp).First().RegistrationId, Datestamp = o.OrderByDescending(z => z.Datestamp).First().Datestamp }).OrderByDescending(o => o.Datestamp).ToDictionary(i => i.Display, o => o.RegistrationId);
                var availableOptions = dicSavedOptions.Select(o => o.Key).ToList();
                // This fixed label is appended after the cards and is compared by text below, so a
                // card display string must never equal it.
                availableOptions.Add("Manage Payment Options");
                // DisplayActionSheet returns the text of the chosen button, which is then matched
                // against the fixed label and the dictionary keys.
                var paymentOption = await CoreMethods.DisplayActionSheet("Payment Options", "Cancel", null, availableOptions.ToArray());

                // Cancel or dismissing the sheet yields an empty or null choice and aborts without
                // reserving anything.
                if (String.IsNullOrEmpty(paymentOption))
                {
                    BusyUploading = false;
                    return null;
                }

                // Managing options goes through the hosted checkout with the saved registrations,
                // like the new-card path, and finishes through the result event.
                if (paymentOption == "Manage Payment Options")
                {
                    LoadingText = "Loading Payment Options , please wait...";
                    // Here the checkout id is read from the payment record (Item2.CheckOutId),
                    // while the new-card path reads it from the registration.
                    var res = await _webApi.GetAsync<Tuple<PeachUserRegistration, PeachPayment>>($"api/peachPaymentsHelper/registeredPay/{amount}/{ConsultancyMetaData.Id}", useApi: false);

                    if (res.Success)
                    {
                        checkoutInProgress = true;

                        _checkOutId = res.Data.Item2.CheckOutId;
                        res.Data.Item1.ServerCreated = true;
                        NavigatedExternallyForFiles = true;
                        await _repo.InsertOrUpdate(res.Data.Item1);
                        BusyUploading = false;

                        checkoutInProgress = true;
                        NavigatedExternallyForFiles = true;

                        if (Device.RuntimePlatform == Device.iOS)
                            MainThread.BeginInvokeOnMainThread(() => { _peachPayment.ProcessCheckout(_checkOutId); });
                        else _peachPayment.ProcessCheckout(_checkOutId);


                        res.Data.Item2.ServerCreated = true;
                        await _repo.InsertOrUpdate(res.Data.Item2);
                        return new Tuple<Guid?, bool>(res.Data.Item2.Id,
                            res.Data.Item2.PaymentSuccess.GetValueOrDefault());

                    }

                    // Reached only when the server call fails. No checkout was opened, and
                    // checkoutInProgress is not set on this path.
                    UserDialogs.Instance.Alert("Could not create payment");
                    BusyUploading = false;
                    return null;
                }

                // A saved card is pre-authorised directly on the server; the result is known
                // immediately, so no checkout event follows.
                if (dicSavedOptions.ContainsKey(paymentOption))
                {
                    LoadingText = $@"Reserving R {amount:0.00} on {paymentOption}, please wait...";

                    // The request path carries the fee, the consultation id and the chosen card's
                    // RegistrationId, looked up by the card's display text.
                    var res = await _webApi.PostAsync<PeachPayment>(
                        $"api/peachPaymentsHelper/reqPreAuthPayment/{amount}/{ConsultancyMetaData.Id}/{dicSavedOptions[paymentOption]}");
                    if (res.Success)
                    {
                        res.Data.ServerCreated = true;
                        await _repo.InsertOrUpdate(res.Data);
                        // The payment record is stored even when the reservation failed, keeping
                        // the server's result locally.
                        if (!res.Data.PaymentSuccess.GetValueOrDefault())
                        {
                            UserDialogs.Instance.Alert("Could not reserve funds. " + res.Data.ResultCodeDescription);
                            BusyUploading = false;
                            return null;
                        }

                        // Only this path returns true as the second value, which lets
                        // ConfirmConsultancyRequest go straight to RequestVideo.
                        var peachPaymentId = res.Data.Id;
                        LoadingText = "Uploading your data, please wait...";
                        return new Tuple<Guid?, bool>(peachPaymentId, true);
                    }

                    UserDialogs.Instance.Alert("Could not reserve amount");
                    BusyUploading = false;
                    return null;
                }

                // A choice matching neither the fixed label nor a saved card returns null.
                BusyUploading = false;
                return null;
            }

            BusyUploading = false;
            return null;
        }

        /// <summary>
        /// Handles the hosted checkout's completion. The work runs on a background task, and bound
        /// property changes that drive the overlay are sent to the main thread.
        /// </summary>
        private void _peachPayment_OnResult(object sender, IPeachPaymentTransaction e)
        {
            // An empty checkout id means no checkout started here is pending, so a stray result
            // event is ignored; the id is cleared again once the result has been validated.
            if (string.IsNullOrEmpty(_checkOutId))
                return;

            Task.Run(async () =>
            {

                // Clearing these flags lets ViewIsDisappearing go back to its normal draft
                // handling after the checkout returns control to the app.
                checkoutInProgress = false;
                NavigatedExternallyForFiles = false;

                // The busy state and its message are set on the main thread while the server
                // validates the checkout.
                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        NavigatedExternallyForFiles = false;
                        BusyUploading = true;
                        LoadingText = "Validating payment";
                    });

                // The server is asked to settle the checkout using its resource path; the returned
                // registration and payment are stored locally before success is checked, so a
                // failed payment is still recorded.
                var results =
                    await _webApi
                        .PostAsync<Tuple<PeachUserRegistration, PeachPayment>>(
                            "api/peachPaymentsHelper/regResult",
                            new {checkOutId = _checkOutId, e.ResourcePath});

                if (results.Success)
                {
                    // A successful response can carry only one part, and each part is saved only
                    // when present.
                    if(results.Data.Item1 != null)
                        await _repo.InsertOrUpdate(results.Data.Item1);

                    if(results.Data.Item2 != null)
                        await _repo.InsertOrUpdate(results.Data.Item2);

                    // Only an explicit true PaymentSuccess submits the request; null or false
                    // shows the result descriptions as toasts instead.
                    if (results.Data.Item2?.PaymentSuccess != null && results.Data.Item2.PaymentSuccess.Value)
                    {
                        // RequestVideo pops and sets pages, so it is started on the main thread
                        // rather than on the Task.Run worker.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await RequestVideo();
                        });
                    }
                    else
                    {
                        // Descriptions from the payment and from the registration are both shown,
                        // payment first; an empty description shows nothing.
                        if (!String.IsNullOrEmpty(results.Data.Item2?.ResultCodeDescription))
                            UserDialogs.Instance.Toast(results.Data.Item2?.ResultCodeDescription ?? "");

                        if (!String.IsNullOrEmpty(results.Data.Item1?.ResultCodeDescription))
                            UserDialogs.Instance.Toast(results.Data.Item1.ResultCodeDescription ?? "");
                    }
                }

                // The id is cleared even when the settle call fails, so a repeated result event
                // for the same checkout is ignored.
                _checkOutId = null;
                // This can run before the RequestVideo call queued above has finished;
                // RequestVideo also clears BusyUploading on its own.
                Device.BeginInvokeOnMainThread(() => BusyUploading = false);
            });
        }

        /// <summary>
        /// Any checkout error resets the external-navigation state so the page does not treat the
        /// next disappearance as a trip to the payment screen.
        /// </summary>
        private void _peachPayment_OnError(object sender, IPeachPaymentError e)
        {
            checkoutInProgress = false;
            NavigatedExternallyForFiles = false;
            _checkOutId = null;
            UserDialogs.Instance.Alert("Could not create payment");
            Device.BeginInvokeOnMainThread(() => BusyUploading = false);
        }

        /// <summary>
        /// A draft with no description, pictures, video or voice note is marked DeadTransaction
        /// when the user leaves normally; anything with content stays a draft. When the user has
        /// gone to the camera, gallery or checkout, the draft is saved unchanged so it can be
        /// resumed.
        /// </summary>
        protected override async void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Clearing BusyUploading first means a setup or upload cut short by leaving does not
            // block setup on the next appearance.
            BusyUploading = false;

            // There is nothing to save when no draft has been assigned yet.
            if (ConsultancyMetaData == null)
                return;

            if (!NavigatedExternallyForFiles)
            {
                // Consultations past Draft, such as submitted ones, are not saved on a normal
                // exit.
                if (ConsultancyMetaData.WorkFlowId == (int) Repository.Constants.WorkFlowStatuses.Draft)
                {
                    // A null media object, or one whose DigitalCabinetDocumentId is empty, counts
                    // as absent. Example: a draft with one picture and nothing else stays a draft.
                    if (!string.IsNullOrEmpty(ConsultancyMetaData.SymptonDescription) ||
                        ConsultancyPictureFiles.Count > 0 ||
                        (ConsultancyVideoFile?.DigitalCabinetDocumentId ?? Guid.Empty) != Guid.Empty ||
                        (ConsultancyVoiceNoteFile?.DigitalCabinetDocumentId ?? Guid.Empty) != Guid.Empty)
                        await _repo.InsertOrUpdate(ConsultancyMetaData);
                    else
                    {
                        ConsultancyMetaData.WorkFlowId = (int)Repository.Constants.WorkFlowStatuses.DeadTransaction;
                        await _repo.InsertOrUpdate(ConsultancyMetaData);
                    }

                    
                }
            }
            else await _repo.InsertOrUpdate(ConsultancyMetaData);

            // Removes the subscription held under the subscriber key "PushNotificationService" for
            // the "UpdateCurrentConsultation" message, on every path that gets past the null
            // check.
            MessagingCenter.Unsubscribe<string>("PushNotificationService",
                "UpdateCurrentConsultation");
        }

        /// <summary>
        /// IsRecording and IsPlaying also end the one-second timers in AddVoiceNote, whose
        /// callbacks return the current value.
        /// </summary>
        private bool _isRecording, _isPlaying, _fileLoading;

        public bool IsRecording
        {
            get => _isRecording;
            set
            {
                if (_isRecording == value) return;
                _isRecording = value;
                RaisePropertyChanged();
            }
        }

        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                if (_isPlaying == value) return;
                _isPlaying = value;
                RaisePropertyChanged();
            }
        }

        public bool FileLoading
        {
            get => _fileLoading;
            set
            {
                if (_fileLoading == value) return;
                _fileLoading = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// The voice note button switches between the record, stop, play and pause images.
        /// </summary>
        private string _recordingStateImage = "microphone_record.png";

        public string RecordingStateImage
        {
            get
            {
                return _recordingStateImage;
            }
            set
            {
                if (string.Equals(_recordingStateImage, value, StringComparison.Ordinal)) return;
                _recordingStateImage = value;
                RaisePropertyChanged();
            }
        }

        private string _practitionerAvailableText;
        public string PractitionerAvailableText
        {
            get
            {
                return _practitionerAvailableText;
            }
            set
            {
                if (string.Equals(_practitionerAvailableText, value, StringComparison.Ordinal)) return;
                _practitionerAvailableText = value;
                RaisePropertyChanged();
            }
        }

        private bool _practitionerAvailable;
        public bool PractitionerAvailable
        {
            get
            {
                return _practitionerAvailable;
            }
            set
            {
                if (_practitionerAvailable == value) return;
                _practitionerAvailable = value;
                // Changing availability also refreshes the command binding whose alert text
                // depends on it.
                RaisePropertyChanged(nameof(PractitionerAvailableCommand));
                RaisePropertyChanged();
            }
        }

        private int _RecordingStateImageOpacity = 1;

        public int RecordingStateImageOpacity
        {
            get
            {
                return _RecordingStateImageOpacity;
            }
            set
            {
                if (_RecordingStateImageOpacity == value) return;
                _RecordingStateImageOpacity = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The current draft. Every command dereferences it, so they rely on SetupConsultation or
        /// CreateNewConsultation having run.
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
                // Replacing the consultation also re-raises the two video call commands, whose
                // actions read its Id.
                if (Equals(_consultancyMetaData, value)) return;
                _consultancyMetaData = value;
                RaisePropertyChanged(nameof(RecallCommand));
                RaisePropertyChanged(nameof(JoinConferenceCommand));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Placeholder with no document until a video is loaded or captured. AddVideo checks its
        /// DigitalCabinetDocument to decide between creating and updating.
        /// </summary>
        private DigitalCabinet _consultancyVideoFile = new DigitalCabinet();
        private bool _hasPatientFamily;
        private string _selectedPatientFamilyId;

        public DigitalCabinet ConsultancyVideoFile
        {
            get
            {
                return _consultancyVideoFile;
            }
            set
            {
                if (Equals(_consultancyVideoFile, value)) return;
                _consultancyVideoFile = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<DigitalCabinet> _consultancyPictureFiles =
            new ObservableCollection<DigitalCabinet>();

        public ObservableCollection<DigitalCabinet> ConsultancyPictureFiles
        {
            get
            {
                return _consultancyPictureFiles;
            }
            set
            {
                if (Equals(ConsultancyPictureFiles, value)) return;
                _consultancyPictureFiles = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each entry pairs a person's id string with a display name. The picker's selection is
        /// kept in SelectedPatientFamilyId.
        /// </summary>
        private ObservableCollection<ControlLookup> _patientFamily = new ObservableCollection<ControlLookup>();

        public ObservableCollection<ControlLookup> PatientFamily
        {
            get
            {
                return _patientFamily;
            }
            set
            {
                if (Equals(PatientFamily, value)) return;
                _patientFamily = value;
                // The picker is only shown when more than the current person is available.
                HasPatientFamily = _patientFamily.Count > 1;
                RaisePropertyChanged();
            }
        }

        public bool HasPatientFamily
        {
            get
            {
                return _hasPatientFamily;
            }
            set
            {
                if (_hasPatientFamily == value) return;
                _hasPatientFamily = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Holds a Guid as a string; ConfirmConsultancyRequest parses it to fill the request's
        /// PatientId.
        /// </summary>
        public string SelectedPatientFamilyId
        {
            get
            {
                return _selectedPatientFamilyId;
            }
            set
            {
                if (string.Equals(_selectedPatientFamilyId, value, StringComparison.Ordinal)) return;
                _selectedPatientFamilyId = value;
                RaisePropertyChanged();
            }
        }

        private int _pictureCount;

        public int PictureCount
        {
            get => _pictureCount;
            set
            {
                if (_pictureCount == value) return;
                _pictureCount = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Text form of PictureCount, such as "3 file(s)". Only ReverseInit sets it.
        /// </summary>
        private string _sPictureCount;

        public string sPictureCount
        {
            get => _sPictureCount;
            set
            {
                if (string.Equals(_sPictureCount, value, StringComparison.Ordinal)) return;
                _sPictureCount = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Follows the same placeholder rule as the video file. AddVoiceNote checks its document's
        /// FilePath to choose between recording and playback.
        /// </summary>
        private DigitalCabinet _consultancyVoiceNoteFile = new DigitalCabinet();

        public DigitalCabinet ConsultancyVoiceNoteFile
        {
            get
            {
                return _consultancyVoiceNoteFile;
            }
            set
            {
                if (Equals(_consultancyVoiceNoteFile, value)) return;
                _consultancyVoiceNoteFile = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Text under the voice note button: elapsed recording time, playback progress, or the
        /// note's length.
        /// </summary>
        private string recordingStatus;


        public string RecordingStatus
        {
            get => recordingStatus;
            set
            {
                if (string.Equals(recordingStatus, value, StringComparison.Ordinal)) return;
                recordingStatus = value;
                RaisePropertyChanged();
            }
        }

        private ICommand _symptomPeriodSelected;

        public ICommand SymptomPeriodSelected
        {
            get
            {
                if (_symptomPeriodSelected == null)
                    _symptomPeriodSelected =
                        new Command<string>((string period) =>
                        {
                        });

                return _symptomPeriodSelected;
            }
        }


        private ICommand _practitionerAvailableCommand;

        /// <summary>
        /// Shows an explanation whose wording depends on PractitionerAvailable; the string
        /// parameter is not read.
        /// </summary>
        public ICommand PractitionerAvailableCommand
        {
            get
            {
                if (_practitionerAvailableCommand == null)
                    _practitionerAvailableCommand = new Command<string>((string period) =>
                    {
                        UserDialogs.Instance.Alert(
                            PractitionerAvailable
                                ? "Your Doctor is currently AVAILABLE. Should your Doctor become unavailable and therefore unable to accept your consultation request, the request will automatically be transferred to the currently available panel of Doctors"
                                : "Your Doctor is currently NOT AVAILABLE. Your consultation request will be transferred to the currently available panel of Doctors");
                    });

                return _practitionerAvailableCommand;
            }
        }

        private ICommand _consultancyFileAction;

        /// <summary>
        /// The command parameter names the media kind. Media can only be added while the
        /// consultation is a Draft; otherwise a read-only toast is shown, and unknown parameters do
        /// nothing.
        /// </summary>
        public ICommand ConsultancyFileAction
        {
            get
            {
                if (_consultancyFileAction == null)
                    _consultancyFileAction =
                        new Command<string>(async (string action) =>
                        {
                            if (ConsultancyMetaData.WorkFlowId == (int) Repository.Constants.WorkFlowStatuses.Draft ||
                                ConsultancyMetaData.WorkFlowId == (int) Repository.Constants.WorkFlowStatuses.Draft)
                                switch (action)
                                {
                                    case "Picture":
                                        await AddPicture();
                                        break;
                                    case "Video":
                                        await AddVideo();
                                        break;
                                    case "VoiceNote":
                                        await AddVoiceNote();
                                        break;
                                }
                            else
                                UserDialogs.Instance.Toast("Currently read only");
                        });

                return _consultancyFileAction;
            }
        }

        private ICommand _consultancyDeleteFileAction;

        /// <summary>
        /// Only "Video" and "VoiceNote" are handled here, under the same Draft rule; pictures are
        /// changed through the gallery page.
        /// </summary>
        public ICommand ConsultancyDeleteFileAction
        {
            get
            {
                if (_consultancyDeleteFileAction == null)
                    _consultancyDeleteFileAction =
                        new Command<string>(async (string action) =>
                        {
                            if (ConsultancyMetaData.WorkFlowId == (int)Repository.Constants.WorkFlowStatuses.Draft ||
                                ConsultancyMetaData.WorkFlowId == (int)Repository.Constants.WorkFlowStatuses.Draft)
                                switch (action)
                                {
                                    case "Video":
                                        await DeleteVideo();
                                        break;
                                    case "VoiceNote":
                                        await DeleteVoiceNote();
                                        break;
                                }
                            else
                                UserDialogs.Instance.Toast("Currently read only");
                        });

                return _consultancyDeleteFileAction;
            }
        }

        private ICommand _recallCommand;

        /// <summary>
        /// Resolves a new video call provider on each run and starts a call keyed by the
        /// consultation id on the main thread; JoinConferenceCommand does the same.
        /// </summary>
        public ICommand RecallCommand
        {
            get
            {
                if (_recallCommand == null)
                    _recallCommand = new Command(() =>
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IVideoCallProvider vid = FreshIOC.Container.Resolve<IVideoCallProvider>();
                            vid.Initialise(ConsultancyMetaData.Id.ToString());
                            vid.Start();
                        });
                    });

                return _recallCommand;
            }
        }

        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new Command(async () =>
                    {
                        // Starts as true, so a draft the server never saw is cancelled locally
                        // without a server call.
                        var cancelled = true;
                        NavigatedExternallyForFiles = false;
                        checkoutInProgress = false;

                        // Only a server-known consultation needs the server to mark it dead; if
                        // that call fails, the local state is left unchanged and the page stays
                        // open.
                        if (ConsultancyMetaData.ServerCreated)
                        {
                            var successUploaded =
                                await _webApi.PostAsync<object>(
                                    $"api/workflow/update?consultationId={ConsultancyMetaData.Id}&workflowStatusId={ (int)Repository.Constants.WorkFlowStatuses.DeadTransaction }");

                            if (successUploaded.Success)
                                ConsultancyMetaData.WorkFlowId = (int) Repository.Constants.WorkFlowStatuses.DeadTransaction;
                            else
                                UserDialogs.Instance.Toast("Something went wrong :(");

                            cancelled = successUploaded.Success;
                        }

                        if (cancelled)
                        {
                            // Set again here because a local-only draft reaches this branch
                            // without the server update above.
                            ConsultancyMetaData.WorkFlowId = (int) Repository.Constants.WorkFlowStatuses.DeadTransaction;
                            await _repo.InsertOrUpdate(ConsultancyMetaData);
                            UserDialogs.Instance.Toast("Virtual consultation has been cancelled");
                            // The page is popped before the shell switches to the profile page.
                            // ViewIsDisappearing then sees DeadTransaction rather than Draft and
                            // leaves the record alone.
                            await CoreMethods.PopPageModel();
                            FreshIOC.Container.Resolve<IShellMasterDetailContainer>().ExternalNavigateTo("Profile");
                        }
                    });

                return _cancelCommand;
            }
        }

        private ICommand _createNewConsultationCommand;

        /// <summary>
        /// Starts a new draft in place of the current one; this command does not change or save the
        /// previous draft.
        /// </summary>
        public ICommand CreateNewConsultationCommand
        {
            get
            {
                if (_createNewConsultationCommand == null)
                    _createNewConsultationCommand = new Command(async () =>
                    {
                        await CreateNewConsultation();
                    });

                return _createNewConsultationCommand;
            }
        }

        /// <summary>
        /// Deletes whichever cabinet row ConsultancyVoiceNoteFile holds: the patient-level row
        /// after a recording, the consultation-level row after loading. The button then returns to
        /// record.
        /// </summary>
        private async Task<bool> DeleteVoiceNote()
        {
            await _repo.Delete(ConsultancyVoiceNoteFile);
            ConsultancyVoiceNoteFile = new DigitalCabinet();

            Device.BeginInvokeOnMainThread(() =>
            {
                RecordingStatus = "";
                RecordingStateImage = "microphone_record.png";
            });

            return true;
        }

        /// <summary>
        /// Works like the voice note delete, without the button reset. The next capture then
        /// creates a new document, since the placeholder has none.
        /// </summary>
        private async Task<bool> DeleteVideo()
        {
            await _repo.Delete(ConsultancyVideoFile);
            ConsultancyVideoFile = new DigitalCabinet();
            return true;
        }

        private string _uploadProgress;

        /// <summary>
        /// Filled only by the sync progress subscription in ConfirmConsultancyRequest.
        /// </summary>
        public string UploadProgress
        {
            get => _uploadProgress;
            set
            {
                if (string.Equals(_uploadProgress, value, StringComparison.Ordinal)) return;
                _uploadProgress = value;
                RaisePropertyChanged();
            }
        }

        private ICommand _joinConferenceCommand;

        public ICommand JoinConferenceCommand
        {
            get
            {
                if (_joinConferenceCommand == null)
                    _joinConferenceCommand = new Command(() =>
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IVideoCallProvider vid = FreshIOC.Container.Resolve<IVideoCallProvider>();
                            vid.Initialise(ConsultancyMetaData.Id.ToString());
                            vid.Start();
                        });
                    });

                return _joinConferenceCommand;
            }
        }

        private ICommand _confirmConsultancyRequest;

        /// <summary>
        /// Runs the whole submit flow in order: validate, warn on mobile data, fetch the fee, save
        /// and send the consultation once, sync it, then take payment and request the consultation.
        /// </summary>
        public ICommand ConfirmConsultancyRequest
        {
            get
            {
                if (_confirmConsultancyRequest == null)
                    _confirmConsultancyRequest = new Command(async () =>
                    {
                        // Symptom text is the only field checked here; media is optional.
                        if (String.IsNullOrEmpty(ConsultancyMetaData.SymptonDescription))
                        {
                            UserDialogs.Instance.Alert("Can't start a virtual consultation without any symptom descriptions");
                            return;
                        }

                        // Only Wi-Fi avoids the prompt; any other connection type asks before
                        // uploading media over mobile data.
                        if (!CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi))
                        {
                            var confirm = await UserDialogs.Instance.ConfirmAsync(
                                "Please note that you are not connected to wifi and data charges may occur",
                                "Wifi not connected", "Proceed", "Cancel");

                            if (!confirm)
                            {
                                UserDialogs.Instance.Alert(
                                    "Upload will not commence as you have not approved to upload without a wifi connection");
                                return;
                            }
                        }

                        LoadingText = "Getting things ready, please wait...";
                        BusyUploading = true;

                        // The fee is fetched first so a failure stops before any local or server
                        // changes are made.
                        var fee = await _webApi.GetAsync<decimal>($"api/consultation/getReserveFee");

                        if (!fee.Success)
                        {
                            UserDialogs.Instance.Alert("Could not request virtual consultation");
                            BusyUploading = false;
                            return;
                        }

                        // A draft with an empty id gets a new Guid before the request copies it.
                        if (ConsultancyMetaData.Id == Guid.Empty ||
                            ConsultancyMetaData.Id == Guid.Empty)
                            ConsultancyMetaData.Id = Guid.NewGuid();

                        if (ConsultancyMetaData.Id == Guid.Empty ||
                            ConsultancyMetaData.Id == Guid.Empty)
                            ConsultancyMetaData.Id = Guid.NewGuid();

                        // Owner and timestamp are refreshed on every confirm, including retries
                        // after a failed payment.
                        ConsultancyMetaData.UserId = _cred.UserId;
                        ConsultancyMetaData.Datestamp = DateTime.Now;
                        // An unparsable or empty family selection leaves the Guid empty, and the
                        // request then names the signed-in user as the patient.
                        Guid.TryParse(SelectedPatientFamilyId, out Guid selectedPatientFamilyId);

                        var newDTO = new ConsultationDTO
                        {
                            Id = ConsultancyMetaData.Id,
                            PatientId = selectedPatientFamilyId == Guid.Empty ? ConsultancyMetaData.UserId : selectedPatientFamilyId,
                            MobileAppProjectId = DorveLor.Bootstrap.Constants.Constants.Config.ProjectId
                        };

                        // A failed local save is only reported as a toast; the flow still goes on
                        // to the server request.
                        var success = await _repo.InsertOrUpdate(ConsultancyMetaData);

                        if (!success)
                            UserDialogs.Instance.Toast("Something went wrong creating the consultation db entry");

                        // The server request and data upload run only once per consultation; a
                        // retry after a failed payment skips straight to payment capture.
                        if (!ConsultancyMetaData.ServerCreated)
                        {
                            var requestSuccess =
                                await _webApi.PostAsync<object>(
                                    "api/consultation/request", newDTO);

                            // On failure, the reason comes from the response data when present,
                            // otherwise from its error text. ServerCreated stays false, so the
                            // next confirm tries the request again.
                            if (!requestSuccess.Success)
                            {
                                BusyUploading = false;
                                string reason = "";
                                if (requestSuccess.Data != null)
                                {
                                    reason = requestSuccess.Data.ToString();
                                }
                                else reason = requestSuccess.Error;
                                UserDialogs.Instance.Toast(reason);
                                BusyUploading = false;
                                return;
                            }

                            BusyUploading = true;
                            // Set before the save and sync below, so the synced copy already
                            // carries the flag.
                            ConsultancyMetaData.ServerCreated = true;
                            // Progress is reset so the percentage reflects only this sync.
                            _sync.ClearProgress();
                            // Unsubscribing first avoids stacking handlers if a previous upload
                            // left a subscription behind.
                            MessagingCenter.Unsubscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage, "Trigger");
                            MessagingCenter.Subscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage, "Trigger", (o, progress) =>
                            {
                                // Progress is ignored outside an active sync, when the total is
                                // zero (avoiding division by zero) or when the count overshoots.
                                // Example: 3 of 8 gives 37.5, shown as "38% complete".
                                if (!progress.SyncInProgress || progress.TotalCount <= 0 ||
                                    progress.CurrentCount > progress.TotalCount)
                                    return;

                                var percentage = (double)progress.CurrentCount / progress.TotalCount * 100;
                                UploadProgress = $"{Math.Round(percentage, 0)}% complete";
                            });

                            // A sync failure is reported but does not stop payment capture, since
                            // ServerCreated is already true.
                            try
                            {
                                // The consultation is saved again with ServerCreated set, then
                                // added as a ConsultationRelated sync action and synced right
                                // away.
                                await _repo.InsertOrUpdate(ConsultancyMetaData);

                                await _sync.SyncData(new List<SyncAction>
                                {
                                    (SyncAction)await _repo.AddSyncOption(ConsultancyMetaData, false,
                                        DorveLor.Bootstrap.Constants.Constants.CustomSyncActions.ConsultationRelated)
                                });
                            }
                            catch (Exception)
                            {
                                BusyUploading = false;
                                UserDialogs.Instance.Toast("Something went wrong :(");
                            }

                            // Removed once the sync call returns, on success or after the catch,
                            // so later progress messages no longer update this page.
                            MessagingCenter.Unsubscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage, "Trigger");
                        }

                        // Payment is only captured for a consultation the server knows about, so
                        // the reservation can be linked to its id.
                        if (ConsultancyMetaData.ServerCreated)
                        {
                            BusyUploading = true;
                            LoadingText = "Capturing payment details";
                            // fee.Data is the reserve amount returned by the server, used by every
                            // payment path.
                            var captureResult = await CapturePayment(fee.Data);

                            if (captureResult == null)
                            {
                                BusyUploading = false;

                                // When the hosted checkout is open, the missing result is not a
                                // refusal, so no alert is shown.
                                if (checkoutInProgress) return;

                                UserDialogs.Instance.Alert("Payment is required to start a virtual consultation");
                                return;
                            }

                            var peachPaymentId = captureResult.Item1;

                            // A null result with checkoutInProgress still set means the hosted
                            // checkout was opened; the outcome then arrives through
                            // _peachPayment_OnResult, so no failure alert is shown and the caller
                            // returns quietly.
                            if (!captureResult.Item2 && !checkoutInProgress)
                                await CheckIfPaymentSuccessfull(peachPaymentId);
                            else
                            {
                                // The saved-card path returns true and goes straight to submitting
                                // the request.
                                if (captureResult.Item2)
                                    await RequestVideo();
                            }
                        }

                        // On the hosted checkout paths this clears the overlay while the checkout
                        // is open; the result handler sets it again.
                        BusyUploading = false;
                    });

                return _confirmConsultancyRequest;
            }
        }

        /// <summary>
        /// Reads the locally stored payment by id; a missing record throws on PaymentSuccess.
        /// </summary>
        private async Task CheckIfPaymentSuccessfull(Guid? peachPaymentId)
        {
            var peachPayment = await _repo.Database.Table<PeachPayment>().Where(o => o.Id == peachPaymentId)
                .FirstOrDefaultAsync();

            // The request is submitted only when the stored payment succeeded. A failure without a
            // description shows nothing.
            if (peachPayment.PaymentSuccess.GetValueOrDefault())
            {
                await RequestVideo();
            }
            else if (!String.IsNullOrEmpty(peachPayment.ResultCodeDescription))
            {
                UserDialogs.Instance.Toast(@"Payment reservation failed: " + peachPayment.ResultCodeDescription);
            }
        }

        /// <summary>
        /// The server is set to Submitted while the local copy is stored as AllocatedToDoctor.
        /// NavigatedExternallyForFiles is raised first so the page popping below does not mark the
        /// draft dead.
        /// </summary>
        private async Task RequestVideo()
        {
            // Queued to the main thread, so it may take effect after the server call has started.
            Device.BeginInvokeOnMainThread(() => NavigatedExternallyForFiles = true);

            var successUploaded =
                await _webApi.PostAsync<object>(
                    $"api/workflow/update?consultationId={ConsultancyMetaData.Id}&workflowStatusId={ (int)Repository.Constants.WorkFlowStatuses.Submitted }");

            if (successUploaded.Success)
            {
                BusyUploading = false;
                ConsultancyMetaData.WorkFlowId = (int)Repository.Constants.WorkFlowStatuses.AllocatedToDoctor;
                await _repo.InsertOrUpdate(ConsultancyMetaData);
                // Cleared before the pop. ViewIsDisappearing then leaves the consultation alone
                // because its status is no longer Draft.
                NavigatedExternallyForFiles = false;

                // The status page model is resolved before this page is popped, then shown as the
                // detail page once the opening thread entry is saved.
                var page = FreshPageModelResolver.ResolvePageModel<ConsultationStatusPageModel>(ConsultancyMetaData.Id);
                await CoreMethods.PopPageModel();
                // The first thread entry records the symptom description followed by the onset
                // date in dd MMM yyyy form, by the signed-in user.
                await _repo.InsertOrUpdate(new ConsultationThread
                {
                    ConsultationId = ConsultancyMetaData.Id,
                    ChangedById = _cred.UserId,
                    Datestamp = DateTime.Now,
                    Id = Guid.NewGuid(),
                    Message = $@"{ConsultancyMetaData.SymptonDescription} (Onset date: {ConsultancyMetaData.OnsetDate:dd MMM yyyy})",
                    Status = (byte)1
                }, true, true);
                // The status page replaces the detail page through the shell resolved from the
                // container, not through this page's navigation stack.
                FreshIOC.Container.Resolve<IShellMasterDetailContainer>().SetDetailPageExternally(page, true);
            }
            else
            {
                BusyUploading = false;
                UserDialogs.Instance.Toast("Something went wrong :(");
            }
        }

        /// <summary>
        /// Shared busy flag: it drives the loading overlay and stops ViewIsAppearing from starting
        /// setup. Several paths set it from background threads.
        /// </summary>
        public bool BusyUploading
        {
            get
            {
                return _busyUploading;
            }
            set
            {
                if (_busyUploading == value) return;
                _busyUploading = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each tap moves the voice note through record, stop, play and pause. The branch taken
        /// depends on whether the note already has a file path and on IsRecording and IsPlaying.
        /// </summary>
        private async Task AddVoiceNote()
        {
            await CheckMicrophonePermission();

            // A voice note with no file path is recorded (start, then stop on the next tap); once
            // a path exists, taps toggle playback.
            if (string.IsNullOrEmpty(ConsultancyVoiceNoteFile.DigitalCabinetDocument?.FilePath))
            {
                if (!IsRecording)
                {
                    // A new Guid name for each recording keeps recordings from sharing a file.
                    AudioFileName = Guid.NewGuid().ToString() + ".wav";
                    _audio.InitRecoreder(AudioFileName);

                    IsRecording = true;
                    Device.BeginInvokeOnMainThread(() => { RecordingStateImage = "microphone_stop.png"; });

                    _audio.StartRecorder();

                    // Example: after 75 ticks the status reads "Recording", then a line break and
                    // "01:15".
                    TimeSpan timeSpan = new TimeSpan(0, 0, 0);
                    // The timer runs until IsRecording is cleared; returning false stops
                    // Device.StartTimer.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        timeSpan += TimeSpan.FromSeconds(1);

                        if (IsRecording)
                            Device.BeginInvokeOnMainThread(() => { RecordingStatus = "Recording \n" + timeSpan.ToString(@"mm\:ss"); });

                        return IsRecording;
                    });
                }
                else
                {
                    IsRecording = false;
                    _audio.StopRecorder();

                    // A placeholder with no document gets a new document and cabinet rows. An
                    // existing document object is updated in memory here.
                    if (ConsultancyVoiceNoteFile.DigitalCabinetDocument == null)
                    {
                        var document = new DigitalCabinetDocument()
                        {
                            DocumentName = "VoiceNote_" + AudioFileName,
                            DateStamp = DateTime.Now,
                            FilePath = _audio.GetVoiceNotePathOnPhone(AudioFileName),
                            DocumentCategoryId = Repository.Constants.DocumentCategories.Media,
                        };

                        // The patient-level row returned becomes the voice note. Its FilePath now
                        // makes the next tap play instead of record.
                        ConsultancyVoiceNoteFile = await CreateDigitalCabinet(document);
                    }
                    else
                    {
                        ConsultancyVoiceNoteFile.DigitalCabinetDocument.FilePath =
                            _audio.GetVoiceNotePathOnPhone(AudioFileName);

                        ConsultancyVoiceNoteFile.DigitalCabinetDocument.DocumentName =
                            "VoiceNote_" + AudioFileName;

                        ConsultancyVoiceNoteFile.DigitalCabinetDocument.DocumentCategoryId =
                            Repository.Constants.DocumentCategories.Media;

                        ConsultancyVoiceNoteFile.DigitalCabinetDocument.DateStamp = DateTime.Now;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RecordingStateImage = "microphone_play.png";
                        // The length is read from the stored path and shown as the status once
                        // recording stops.
                        var duration = _audio.GetVoiceNoteLength(ConsultancyVoiceNoteFile.DigitalCabinetDocument.FilePath);
                        RecordingStatus = duration;
                    });

                    // After stopping, a new file name and recorder are prepared so another
                    // recording does not overwrite the saved file.
                    await Task.Delay(1000);
                    AudioFileName = Guid.NewGuid().ToString() + ".wav";
                    _audio.InitRecoreder(AudioFileName);
                }
            }
            else
            {

                if (!IsPlaying)
                {
                    IsPlaying = true;
                    // The length is read once at the start. Example: 12 seconds in, the status
                    // reads "Playing", a line break, "00:12 / " and that length.
                    var duration = _audio.GetVoiceNoteLength(ConsultancyVoiceNoteFile.DigitalCabinetDocument?.FilePath);

                    // The stored FilePath is passed through GetVoiceNotePathOnPhone before
                    // playing.
                    var filePath =
                        _audio.GetVoiceNotePathOnPhone(ConsultancyVoiceNoteFile.DigitalCabinetDocument?.FilePath);

                    _audio.PlayVoiceNote(filePath);
                    // The handler is added on every play, so repeated plays raise the finish
                    // handler more than once.
                    _audio.OnFinishedPlayingEvent += _player_OnFinishedPlayingEvent;

                    TimeSpan timeSpan = new TimeSpan(0, 0, 0);

                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        timeSpan += TimeSpan.FromSeconds(1);

                        if (IsPlaying)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                RecordingStatus = "Playing \n" + timeSpan.ToString(@"mm\:ss") + " / " + duration;
                            });
                        }

                        return IsPlaying;
                    });

                    Device.BeginInvokeOnMainThread(() => { RecordingStateImage = "microphone_pause.png"; });
                }
                else
                {
                    // Tapping during playback stops it; a later tap calls PlayVoiceNote again with
                    // a fresh timer.
                    IsPlaying = false;
                    _audio.StopVoiceNote();
                    Device.BeginInvokeOnMainThread(() => { RecordingStateImage = "microphone_play.png"; });
                }
            }
        }

        /// <summary>
        /// Stores the document, then a patient-level cabinet row and a consultation-level child row
        /// pointing to it. Existing rows for the same document and owner are reused by id, so
        /// adding again updates rather than duplicates. Returns the patient-level row.
        /// </summary>
        private async Task<DigitalCabinet> CreateDigitalCabinet(DigitalCabinetDocument document)
        {
            // The document is stored first, so both cabinet rows can point at its id.
            await _repo.InsertOrUpdate(document);

            var newDigitalCabinetId = Guid.NewGuid();

            // Example: a picture returned twice from the gallery keeps its document id, so the
            // second pass finds the patient row and reuses its id.
            var existingPatientCabinet = await _repo.Database.Table<DigitalCabinet>().Where(o =>
                    o.DigitalCabinetDocumentId == document.Id && o.ReferenceId == _cred.UserId)
                .FirstOrDefaultAsync();

            if (existingPatientCabinet != null)
                newDigitalCabinetId = existingPatientCabinet.Id;

            var newDigitalCabinet = new DigitalCabinet()
            {
                Id = newDigitalCabinetId,
                ReferenceId = _cred.UserId,
                ReferenceTableName = "Patient",
                DigitalCabinetDocumentId = document.Id,
                ParentDigitalCabinetId = null,
                Status = (byte) 1,
                DateStamp = DateTime.Now,
                DigitalCabinetDocument = document
            };

            await _repo.InsertOrUpdate(newDigitalCabinet);

            var newDigitalCabinetConsultationId = Guid.NewGuid();

            // The consultation row is matched by parent and consultation id, so the same document
            // attached to another consultation gets its own row.
            var existingConsultationCabinet = await _repo.Database.Table<DigitalCabinet>().Where(o =>
                    o.ParentDigitalCabinetId == newDigitalCabinetId && o.ReferenceId == ConsultancyMetaData.Id)
                .FirstOrDefaultAsync();

            if (existingConsultationCabinet != null)
                newDigitalCabinetConsultationId = existingConsultationCabinet.Id;

            var newDigitalCabinet_Consultation = new DigitalCabinet()
            {
                Id = newDigitalCabinetConsultationId,
                ReferenceId = ConsultancyMetaData.Id,
                ReferenceTableName = "Consultation",
                DigitalCabinetDocumentId = document.Id,
                ParentDigitalCabinetId = newDigitalCabinetId,
                Status = (byte) 1,
                DateStamp = DateTime.Now,
                DigitalCabinetDocument = document
            };

            await _repo.InsertOrUpdate(newDigitalCabinet_Consultation);

            // Callers get the patient-level row, while LoadPictures and the other loaders read the
            // consultation-level rows.
            return newDigitalCabinet;
        }

        /// <summary>
        /// Runs when playback ends. Clearing IsPlaying also ends the playback timer on its next
        /// tick, and the status goes back to the note's length.
        /// </summary>
        private void _player_OnFinishedPlayingEvent(object sender, bool e)
        {
            _audio.StopVoiceNote();
            IsPlaying = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                var duration = _audio.GetVoiceNoteLength(ConsultancyVoiceNoteFile.DigitalCabinetDocument?.FilePath);
                RecordingStateImage = "microphone_play.png";
                RecordingStatus = duration;
            });
        }

        /// <summary>
        /// TakeVideo returns null when no video is captured, and the video placeholder is then left
        /// as it was.
        /// </summary>
        private async Task<bool> AddVideo()
        {
            await CheckCameraPermission();
            FileLoading = true;
            // Set before opening the camera so leaving the page keeps the draft instead of marking
            // it dead.
            NavigatedExternallyForFiles = true;
            MediaFile video = await _MediaProvider.TakeVideo();

            if (video != null)
            {
                // The first video gets a new document and cabinet rows. A later video replaces the
                // path and name of the existing document in memory.
                if (ConsultancyVideoFile.DigitalCabinetDocument == null)
                {
                    var document = new DigitalCabinetDocument()
                    {
                        DocumentName = "Video_" + Guid.NewGuid() + ".mp4",
                        DateStamp = DateTime.Now,
                        FilePath = video.Path,
                        DocumentCategoryId = Repository.Constants.DocumentCategories.Media
                    };

                    ConsultancyVideoFile = await CreateDigitalCabinet(document);
                }
                else
                {
                    ConsultancyVideoFile.DigitalCabinetDocument.FilePath = video.Path;
                    ConsultancyVideoFile.DigitalCabinetDocument.DocumentName = "Video_" + Guid.NewGuid() + ".mp4";
                    ConsultancyVideoFile.DigitalCabinetDocument.DateStamp = DateTime.Now;
                    ConsultancyVideoFile.DigitalCabinetDocument.DocumentCategoryId = Repository.Constants.DocumentCategories.Media;
                }

                // The media file is disposed once its path has been copied into the document.
                video.Dispose();
            }

            // FileLoading is cleared whether or not a video was taken.
            FileLoading = false;
            return true;
        }

        /// <summary>
        /// Opens the gallery page modally; the chosen pictures come back through ReverseInit.
        /// </summary>
        private async Task<bool> AddPicture()
        {
            await CheckCameraPermission();
            NavigatedExternallyForFiles = true;
            await CoreMethods.PushPageModel<GalleryPhotoPageModel>(null, true, true);

            // The current pictures are sent to the gallery page so it opens with them already
            // selected.
            var cabinetDocs = ConsultancyPictureFiles.Select(o =>
                new Tuple<PhotoPageModelItem, Position>(
                    new PhotoPageModelItem()
                    {
                        Path = o.DigitalCabinetDocument.FilePath,
                        Id = o.DigitalCabinetDocumentId
                    },
                    new Position())).ToList();

            // Sent after the push, so it relies on the gallery page already listening for
            // "PhotoParameter".
            MessagingCenter.Send(cabinetDocs, "PhotoParameter");

            return true;
        }

        /// <summary>
        /// Pictures returned from the gallery get new ids when they have none; CreateDigitalCabinet
        /// reuses rows for known ids, so returned existing pictures are not duplicated.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            if (returnedData is ObservableCollection<Tuple<PhotoPageModelItem, Position>> data)
            {
                foreach (var pic in data)
                {
                    pic.Item1.Id = pic.Item1.Id == Guid.Empty ? Guid.NewGuid() : pic.Item1.Id;

                    // DocumentName is built from the file name, for example "Picture_photo1.jpg"
                    // for a path ending in photo1.jpg. LoadPictures matches it by the "Picture"
                    // prefix.
                    await CreateDigitalCabinet(new DigitalCabinetDocument()
                    {
                        DocumentName = "Picture_" + Path.GetFileName(pic.Item1.Path),
                        DateStamp = DateTime.Now,
                        DocumentCategoryId = Repository.Constants.DocumentCategories.Media,
                        Id = pic.Item1.Id,
                        FilePath = pic.Item1.Path
                    });
                }

                // The reload reads the consultation-level rows just written, and that list is what
                // the page shows.
                await LoadPictures();
                // The count shown is what the gallery returned, not the reloaded list.
                PictureCount = data.Count;
                sPictureCount = $@"{PictureCount} file(s)";
            }
        }
    }
}
