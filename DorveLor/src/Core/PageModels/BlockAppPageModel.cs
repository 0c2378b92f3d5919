/*
 * Runs a blocking screen that keeps the user out of the app until a practitioner is linked and a
 * subscription is paid. Init sets the message, and whether the payment option shows, from an
 * AppBlockType. The sync handler watches patient and family-member sync results. Once the local
 * Person has a practitioner, it either navigates to Profile or switches to the payment block. The
 * payment command registers a subscription on the server, stores the returned records, keeps the
 * checkout id and opens the checkout. The result event then sends that id back for validation.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using DorveLor.Core.Navigation.Containers;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Repository;
using SQLite;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    public class BlockAppPageModel : FreshMvvm.FreshBasePageModel
    {
        private IShellMasterDetailContainer _shell;
        private IWebApiComms _api;
        private IRepoService<SQLiteAsyncConnection> _repo;
        private ICredentialService _cred;
        private IPeachPayment _peachPayment;
        private ISyncDataProvider<SyncAction> _sync;
        /// <summary>
        /// Set by PaymentMethodsCommand and read by _peachPayment_OnResult, which ignores results
        /// while it is null or empty and resets it to null when done, so one checkout is tracked at
        /// a time.
        /// </summary>
        private string _checkOutId;

        public BlockAppPageModel(IShellMasterDetailContainer shell, IWebApiComms api, 
            IRepoService<SQLiteAsyncConnection> repo, ICredentialService cred,
            IPeachPayment peachPayment, ISyncDataProvider<SyncAction> sync)
        {
            _shell = shell;
            _api = api;
            _repo = repo;
            _cred = cred;
            _peachPayment = peachPayment;
            _sync = sync;

            // The sync handler is detached again once navigation to Profile is queued; the payment
            // handlers stay attached for the model's lifetime.
            _sync.OnSuccessProcess += SyncOnOnSuccessProcess;
            _peachPayment.OnError += _peachPayment_OnError;
            _peachPayment.OnResult += _peachPayment_OnResult;
        }

        /// <summary>
        /// Declared async void because it is an event handler, so exceptions after an await are not
        /// returned to the sync provider.
        /// </summary>
        private async void SyncOnOnSuccessProcess(object sender, ISuccessProcessParams p)
        {
            // Only these three sync action types are acted on; any other sync result is ignored.
            if (p.Type == Constants.CustomSyncActions.Patient 
                || p.Type == Constants.CustomSyncActions.PrimaryFamilyMemberCardLoaded 
                || p.Type == Constants.CustomSyncActions.FamilyMembers)
            {
                var person = await _repo.Database.Table<Person>()
                    .Where(o => o.Id == _cred.UserId).FirstOrDefaultAsync();

                // A Person with a null or empty PractitionerId counts as unlinked, and the screen
                // stays as it is until a later sync supplies one.
                if (person != null && person.PractitionerId != Guid.Empty && person.PractitionerId != null)
                {
                    // Counts successful payment registrations stored locally for this user; zero
                    // means no subscription has been captured yet.
                    var paymentRecords = await _repo.Database.Table<PeachUserRegistration>()
                        .Where(o => o.UserId == _cred.UserId && o.RegistrationSuccess == true).CountAsync();

                    var canNavigate = true;

                    // With no successful registration and no primary member card loaded, the
                    // person is read again and navigation is refused if the card flag is now set.
                    // Example: a linked user with one successful registration skips this block and
                    // goes to Profile.
                    if (paymentRecords == 0 && person.PrimaryMemberCardLoaded.GetValueOrDefault() == false)
                    {
                        //If the primary user, check linking
                        person = await _repo.Database.Table<Person>()
                            .Where(o => o.Id == _cred.UserId).FirstOrDefaultAsync();

                        if (person.PrimaryMemberCardLoaded.GetValueOrDefault())
                            canNavigate = false;
                    }

                    if (canNavigate)
                    {
                        // Unsubscribing first stops later sync results from queuing a second
                        // navigation.
                        _sync.OnSuccessProcess -= SyncOnOnSuccessProcess;

                        // Page refresh and navigation touch the UI, so they are marshalled to the
                        // main thread from the sync callback.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ((ShellMasterDetailContainer)_shell).RefreshPages();
                            _shell.ExternalNavigateTo("Profile");
                        });
                    }
                    else
                        Init(AppBlockType.Payment);
                }
            }
        }

        /// <summary>
        /// Called with navigation data and again internally to reset the screen; a value that is
        /// not an AppBlockType only runs the base Init.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            if (initData is AppBlockType appBlockType)
            {
                switch (appBlockType)
                {
                    case AppBlockType.Waiting:
                        BlockingText = "Your account registration for Fendabex was received. Fendabex will link your account to a doctor and you will be notified once this action is complete.";
                        break;
                    // ShowPaymentMethods is set to true only here, and Waiting and Linking leave
                    // it unchanged.
                    case AppBlockType.Payment:
                        BlockingText = "Fendabex works on a monthly subscription basis which requires payment details to be captured before you are able to access all the functionality of the application.";
                        ShowPaymentMethods = true;
                        break;
                    case AppBlockType.Linking:
                        BlockingText = "You cannot use Fendabex without any Doctor linked to your profile. Please contact Fendabex";
                        break;
                }
            }
        }

        private string _blockingText;
        public string BlockingText
        {
            get => _blockingText;
            set
            {
                // The ordinal comparison skips the change notification when the same text is
                // assigned again, as happens each time Init re-applies the Payment block.
                if (string.Equals(_blockingText, value, StringComparison.Ordinal))
                    return;

                _blockingText = value;
                RaisePropertyChanged(nameof(BlockingText));
            }
        }

        private bool _showPaymentMethods;
        public bool ShowPaymentMethods
        {
            get => _showPaymentMethods;
            set
            {
                if (_showPaymentMethods == value)
                    return;

                _showPaymentMethods = value;
                RaisePropertyChanged(nameof(ShowPaymentMethods));
            }
        }

        /// <summary>
        /// The getter builds a new Command on every read.
        /// </summary>
        public ICommand PaymentMethodsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Hiding the payment option first stops a second tap from starting another
                    // registration while the request is running; the failure paths call
                    // Init(Payment) to show it again.
                    ShowPaymentMethods = false;
                    UserDialogs.Instance.ShowLoading("Requesting Payment...");
                    var response = await _api.GetAsync<Tuple<PeachUserRegistration, PeachPayment>>("api/peachPaymentsHelper/registerSubscription");
                    UserDialogs.Instance.HideLoading();

                    if (response.Success)
                    {
                        // Item1 is the registration record and Item2 the payment record. The
                        // checkout id must be stored before ProcessCheckout so the result handler
                        // can match the outcome.
                        _checkOutId = response.Data.Item1.CheckoutId;

                        // ServerCreated is flagged before saving locally because these records
                        // came from the server.
                        response.Data.Item1.ServerCreated = true;
                        await _repo.InsertOrUpdate(response.Data.Item1);

                        //Make the call to open the window
                        _peachPayment.ProcessCheckout(_checkOutId);

                        response.Data.Item2.ServerCreated = true;
                        await _repo.InsertOrUpdate(response.Data.Item2);
                    }
                    else
                        Init(AppBlockType.Payment);
                });
            }
        }

        public ICommand HowItWorksCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Opens the explanation page in the in-app web view by passing its address as
                    // init data.
                    await CoreMethods.PushPageModel<WebViewPageModel>("https://fendabex.example/how-it-works/");
                });
            }
        }

        /// <summary>
        /// Any checkout error shows a generic alert and resets to the Payment block so the user can
        /// try again.
        /// </summary>
        void _peachPayment_OnError(object sender, IPeachPaymentError e)
        {
            UserDialogs.Instance.Alert("Could not create payment");
            Init(AppBlockType.Payment);
        }

        void _peachPayment_OnResult(object sender, IPeachPaymentTransaction e)
        {
            // Results that arrive with no pending checkout are dropped.
            if (string.IsNullOrEmpty(_checkOutId))
                return;

            // Runs on the main thread because it shows dialogs and toasts. The async lambda means
            // the event source does not wait for validation to finish.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    UserDialogs.Instance.ShowLoading("Validating Payment...");

                    // Sends the pending checkout id and the resource path reported by the checkout
                    // to the server, which returns the updated registration and payment records.
                    var response =
                        await _api.PostAsync<Tuple<PeachUserRegistration, PeachPayment>>(
                            "api/peachPaymentsHelper/regResult",
                            new
                            {
                                Item1 = _checkOutId,
                                Item2 = e.ResourcePath
                            });

                    UserDialogs.Instance.HideLoading();

                    if (response.Success)
                    {
                        // Each returned record is saved only when present.
                        if (response.Data.Item1 != null)
                            await _repo.InsertOrUpdate(response.Data.Item1);

                        if (response.Data.Item2 != null)
                            await _repo.InsertOrUpdate(response.Data.Item2);

                        // A successful payment marks the local person as a payer and saves it,
                        // then leaves the block screen the same way the sync path does.
                        if (response.Data.Item2.PaymentSuccess.GetValueOrDefault())
                        {
                            var person = await _repo.Database.Table<Person>().Where(o => o.Id == _cred.UserId).FirstOrDefaultAsync();
                            person.Payer = true;
                            await _repo.InsertOrUpdate(person, true, true);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                _sync.OnSuccessProcess -= SyncOnOnSuccessProcess;

                                ((ShellMasterDetailContainer)_shell).RefreshPages();
                                _shell.ExternalNavigateTo("Profile");
                            });
                        }
                        else
                        {
                            // On an unsuccessful payment, each non-empty result description is
                            // shown as a toast, payment first and then registration, before the
                            // payment block is shown again.
                            if(!string.IsNullOrEmpty(response.Data.Item2.ResultCodeDescription))
                                UserDialogs.Instance.Toast(response.Data.Item2.ResultCodeDescription);

                            if (!string.IsNullOrEmpty(response.Data.Item1?.ResultCodeDescription))
                                UserDialogs.Instance.Toast(response.Data.Item1.ResultCodeDescription);

                            Init(AppBlockType.Payment);
                        }
                    }
                    else
                        Init(AppBlockType.Payment);
                }
                catch (Exception ex)
                {
                    // Any exception hides the loading dialog left open by the failed call and
                    // returns to the payment block.
                    UserDialogs.Instance.HideLoading();
                    Init(AppBlockType.Payment);
                }

                // The id is cleared after every outcome, including exceptions, so a repeated
                // result event is ignored until a new checkout starts.
                _checkOutId = null;
            });
        }
    }
}
