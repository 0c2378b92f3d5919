/*
 * Runs the sign-in, registration, forgot-password and forced change-password screens as carousel
 * slides that all bind to one page model instance. Init adds three partial views, and each slide
 * reads and writes the same validatable fields. Commands either move CarouselPosition or call
 * Login and Register, which validate input, call the web API and the token client, and store
 * tokens through the credential service. After a successful login, SuccessfullLoginAsync checks
 * storage permission and, on first login, runs the initial sync with progress driven by
 * MessagingCenter messages. It then starts the message broker, loads the profile and swaps the
 * root navigation. When the server demands a password change, Login keeps the access token in
 * tempAccessToken so the change-password slide can still call the API after the stored credentials
 * are deleted.
 */
using System.Collections.Generic;
using DorveLor.Core.Controls;
using DorveLor.Core.Controls.Models;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Providers.Interfaces;
using Torretec.Common.PushNotifications;
using Repository.Models.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    using Acr.UserDialogs;
    using FreshMvvm;
    using Torretec.Common;
    using Torretec.Common.Models;
    using Torretec.Common.MessagingCenterMessages;
    using Torretec.Common.Sync;
    using Torretec.Common.Validations;
    using Torretec.Interfaces;
    using Repository;
    using System;
    using DorveLor.Core.Navigation.Containers;
    using DorveLor.Core.Views;
    using System.Linq;
    using DorveLor.Core.Views.SignIn;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using DorveLor.Bootstrap;
    using DorveLor.Bootstrap.Constants;
    using Constants = DorveLor.Bootstrap.Constants.Constants;
    using DorveLor.Core.Models;
    using IdentityModel.Client;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;
    using SQLite;
    using Xamarin.Forms;

    /// <summary>
    /// The injected services are stored once in the constructor, and every field and command below
    /// is bound by the partial views that Init creates with this instance as BindingContext.
    /// </summary>
    public class SignInPageModel : FreshBasePageModel
    {

        /// <summary>
        /// Repository service used after login to save the current user and to start background
        /// sync.
        /// </summary>
        private readonly IRepoService<SQLiteAsyncConnection> _repoProvider = null;
        private readonly IWebApiComms _api = null;
        /// <summary>
        /// Sync provider: SuccessfullLoginAsync clears its progress, runs SyncData passes and then
        /// sets SkipBackground back to false.
        /// </summary>
        private readonly ISyncDataProvider<SyncAction> _sync = null;
        /// <summary>
        /// Credential store: Init reads the saved user name from it, Login copies its access token
        /// before deleting credentials, and the broker start reads the user and device ids from it.
        /// </summary>
        private readonly ICredentialService _cred = null;
        /// <summary>
        /// Starts true; Init clears it when the init data is a RegisterConfig asking to skip
        /// sign-in, and Register then returns to the sign-in slide instead of logging in.
        /// </summary>
        bool AutoSignIn = true;
        private readonly ICyvovanRepo _cyvovanRepo;
        /// <summary>
        /// SuccessfullLoginAsync casts this to ShellMasterDetailContainer, so the registered
        /// implementation must be that concrete type or the cast throws InvalidCastException.
        /// </summary>
        private readonly IShellMasterDetailContainer _shell;
        private readonly ISelectedUser _selectedUser;

        private bool _lottieAnimationVisible = true;

        /// <summary>
        /// Bound visibility flag for the animation; it starts true and is raised only when the
        /// value actually changes.
        /// </summary>
        public bool LottieAnimationVisible {
            get => _lottieAnimationVisible;
            set
            {
                if (_lottieAnimationVisible == value) return;
                _lottieAnimationVisible = value;
                RaisePropertyChanged(nameof(LottieAnimationVisible));
            }
        }

        private int _carouselPosition;
        public int CarouselPosition
        {
            get { return _carouselPosition; }
            set
            {
                // Setting the same position again returns early, so it neither notifies nor pushes
                // a duplicate onto the history stack.
                if (_carouselPosition == value) return;
                _carouselPosition = value;
                RaisePropertyChanged("CarouselPosition");
                // Each new slide index is recorded. For example, ShowRegister (1) followed by
                // ShowSignIn (0) leaves the stack holding 1 then 0, with 0 on top.
                CarouselStackPosition.Push(value);
            }
        }
        private Stack<int> _carouselStackPosition;
        /// <summary>
        /// Keep track of back changes to navigate back the correct way
        /// </summary>
        public Stack<int> CarouselStackPosition
        {
            get => _carouselStackPosition;
            set
            {
                // Stack has no value equality, so Equals here compares references: only assigning
                // the very same instance is ignored.
                if (Equals(CarouselStackPosition, value)) return;
                _carouselStackPosition = value;
                RaisePropertyChanged("CarouselStackPosition");
            }
        }

        /// <summary>
        /// Signin PageModel constructor
        /// </summary>
        /// <param name="repoProvider">The entity provider for the database</param>
        /// <param name="api">API call service for webapi functionality</param>
        /// <param name="sync">Datasync service for syncing between server and local db</param>
        /// <param name="cred">Token service for storing acccess and refresh tokens</param>
        public SignInPageModel(IRepoService<SQLiteAsyncConnection> repoProvider, IWebApiComms api, ISyncDataProvider<SyncAction> sync, ICredentialService cred, ICyvovanRepo cyvovanRepo, IShellMasterDetailContainer shell, ISelectedUser selectedUser) : base()
        {
            this._repoProvider = repoProvider;
            this._api = api;
            this._sync = sync;
            this._cred = cred;
            _cyvovanRepo = cyvovanRepo;
            this._shell = shell;
            _selectedUser = selectedUser;
            // Registers the base rules on the validatable fields; Register and Login later add or
            // remove the shared emailRule and passwordRule on top of them.
            AddValidations();

            // Created here so the CarouselPosition setter has a stack to push onto.
            CarouselStackPosition = new Stack<int>();
        }

        private Color _loginBackgroundColor = Color.FromHex("#4D1f77b1");
        /// <summary>
        /// Bound background colour of the login area, notifying only when the value changes.
        /// </summary>
        public Color LoginBackgroundColor
        {
            get => _loginBackgroundColor;
            set
            {
                if (_loginBackgroundColor == value) return;
                _loginBackgroundColor = value;
                RaisePropertyChanged(nameof(LoginBackgroundColor));
            }
        }

        private bool _showLoginBackground = true;
        public bool ShowLoginBackground
        {
            get => _showLoginBackground;
            set
            {
                if (_showLoginBackground == value) return;
                _showLoginBackground = value;
                RaisePropertyChanged(nameof(ShowLoginBackground));
            }
        }

        private Color _textColor = Color.White;
        public Color TextColor
        {
            get => _textColor;
            set
            {
                if (_textColor == value) return;
                _textColor = value;
                RaisePropertyChanged(nameof(TextColor));
            }
        }

        private RegisterPageDisplayPreset _displayPreset;
        /// <summary>
        /// Chosen on every appearance in ViewIsAppearing; Register reads it to decide which
        /// registration checks apply.
        /// </summary>
        public RegisterPageDisplayPreset DisplayPreset
        {
            get { return _displayPreset; }
            set
            {
                if (Equals(_displayPreset, value)) return;
                _displayPreset = value;
                RaisePropertyChanged("DisplayPreset");
            }
        }

        /// <summary>
        /// This method is called everytime the page model is loaded, and the Model passed is contained in the initData parameter
        /// </summary>
        /// <param name="initData">The model passed for the current page </param>
        public override void Init(object initData)
        {
            base.Init(initData);

            // Add order fixes the slide indices that the Show commands rely on: sign-in is 0,
            // register is 1 and forgot-password is 2.
            Views.Add(new SignInPartial() { BindingContext = this });
            Views.Add(new RegisterPartial() { BindingContext = this });
            Views.Add(new ForgotPasswordPartial() { BindingContext = this });

            // The exact type match means a subclass of RegisterConfig takes the else branch
            // instead.
            if (initData != null && initData.GetType() == typeof(RegisterConfig))
            {
               var config = initData as RegisterConfig;
               // Only an explicit true turns auto sign-in off; any other value leaves AutoSignIn
               // at its default of true.
               if (config.SkipSignInAfterRegister == true)
                   AutoSignIn = false;
            }
            else
            {
                // Prefills the sign-in user name from stored credentials. This is skipped when a
                // RegisterConfig is passed, and also when no name is stored.
                if (!string.IsNullOrEmpty(_cred.UserName))
                    Username.Value = _cred.UserName;
            }

        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Broadcasts a Startup message carrying true each time the page appears.
            MessagingCenter.Send<string, bool>("Startup", "Startup", true);

            // The ZENSAVIO environment shows ID and membership number fields without a voucher,
            // and all others show only the voucher field. Because this always assigns a preset,
            // Register normally takes its non-null branch, which checks ID/membership presence and
            // skips voucher validation.
            if (Constants.CurrentAppConfigEnvironment.IsZENSAVIO)
            {
                DisplayPreset = new RegisterPageDisplayPreset()
                {
                    ShowVoucherCode = false,
                    ShowIdNumber = true,
                    ShowMembershipNo = true
                };
            }
            else
            {
                DisplayPreset = new RegisterPageDisplayPreset()
                {
                    ShowVoucherCode = true,
                    ShowIdNumber = false,
                    ShowMembershipNo = false
                };
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // Removes the sync progress handler that SuccessfullLoginAsync subscribes, so progress
            // messages stop updating this page once it is hidden.
            MessagingCenter.Unsubscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage, "Trigger");
        }

        private ObservableCollection<View> _views = new ObservableCollection<View>();
        /// <summary>
        /// Carousel slides. Login appends a ChangePasswordPartial at runtime, so the collection can
        /// grow beyond the three views added by Init.
        /// </summary>
        public ObservableCollection<View> Views
        {
            get
            {
                return _views;
            }
            set
            {
                if (object.Equals(this.Views, value)) return;
                _views = value;

                base.RaisePropertyChanged("Views");
            }
        }

        private int _uploadPerc;

        /// <summary>
        /// Percentage shown during first-login sync; the progress handler only ever raises it.
        /// </summary>
        public int UploadPerc
        {
            get => _uploadPerc;
            set
            {
                if (_uploadPerc == value) return;
                _uploadPerc = value;
                RaisePropertyChanged(nameof(UploadPerc));
            }
        }

        private bool _uploadDelayComplete;

        /// <summary>
        /// Stays false until one second after the progress handler is set up, and progress messages
        /// received earlier are ignored.
        /// </summary>
        public bool UploadDelayComplete
        {
            get => _uploadDelayComplete;
            set
            {
                if (_uploadDelayComplete == value) return;
                _uploadDelayComplete = value;
                RaisePropertyChanged(nameof(UploadDelayComplete));
            }
        }

        private string _uploadProgress;

        /// <summary>
        /// Shows "Calculating..." first, then "N% complete" text built from UploadPerc.
        /// </summary>
        public string UploadProgress
        {
            get => _uploadProgress;
            set
            {
                if (string.Equals(_uploadProgress, value, StringComparison.Ordinal)) return;
                _uploadProgress = value;
                RaisePropertyChanged(nameof(UploadProgress));
            }
        }


        private bool _gettingThingsReady;
        /// <summary>
        /// The boolean value for the 'Getting ready' animation
        /// </summary>
        public bool GettingThingsReady
        {
            get => _gettingThingsReady;
            set
            {
                if (_gettingThingsReady == value) return;
                _gettingThingsReady = value;
                RaisePropertyChanged(nameof(GettingThingsReady));
            }
        }

        private string _progressText;
        /// <summary>
        /// The text shown with the 'Getting ready' animation
        /// </summary>
        public string ProgressText
        {
            get => _progressText;
            set
            {
                if (string.Equals(_progressText, value, StringComparison.Ordinal)) return;
                _progressText = value;
                RaisePropertyChanged(nameof(ProgressText));
            }
        }

        private bool _isToggled = false;

        /// <summary>
        /// When true, confirm-password matching is skipped and ConfirmPassword is filled from
        /// Password (registration) or NewPassword (change password).
        /// </summary>
        public bool IsPasswordVisible
        {
            get { return _isToggled; }
            set
            {
                if (_isToggled == value) return;
                _isToggled = value;
                base.RaisePropertyChanged("IsPasswordVisible");
            }
        }

        private bool _isUserInteractionEnabled = true;

        /// <summary>
        /// Login sets this false when it forces the change-password slide.
        /// </summary>
        public bool IsUserInteractionEnabled
        {
            get => _isUserInteractionEnabled;
            set
            {
                if (_isUserInteractionEnabled == value) return;
                _isUserInteractionEnabled = value;
                RaisePropertyChanged(nameof(IsUserInteractionEnabled));
            }
        }
        /// <summary>
        /// First name for registration
        /// </summary>
        private ValidatableObject<string> _firstName = new ValidatableObject<string>();
        public ValidatableObject<string> FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                if (object.Equals(FirstName, value)) return;
                _firstName = value;
                RaisePropertyChanged(nameof(FirstName));
            }
        }
        /// <summary>
        /// Last name for registration
        /// </summary>
        private ValidatableObject<string> _lastName = new ValidatableObject<string>();
        public ValidatableObject<string> LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                if (object.Equals(LastName, value)) return;
                _lastName = value;
                RaisePropertyChanged(nameof(LastName));
            }
        }

        /// <summary>
        /// One shared instance, so Contains and Remove in Login find exactly what Register added.
        /// It is separate from the email rule added in AddValidations, which stays on Username.
        /// </summary>
        private readonly IsValidEmailRule<string> emailRule = new IsValidEmailRule<string>()
        {
            ValidationMessage = "A valid email is required."
        };

        /// <summary>
        /// Username for registration or Login
        /// Needs to be a valid email
        /// </summary>
        private ValidatableObject<string> _username = new ValidatableObject<string>();


        public ValidatableObject<string> Username
        {
            get
            {
                return _username;
            }
            set
            {
                if (object.Equals(Username, value)) return;
                _username = value;
                base.RaisePropertyChanged("Username");
            }
        }

        /// <summary>
        /// ValidateRegistration adds it if absent and Login removes it, so this rule applies to
        /// registration but is taken off before sign-in.
        /// </summary>
        private readonly PasswordValidation<string> passwordRule = new PasswordValidation<string>();

        private ValidatableObject<string> _newPassword = new ValidatableObject<string>();

        /// <summary>
        /// Field of the change-password slide, checked by its rules and by the name checks in
        /// ValidateChangePassword.
        /// </summary>
        public ValidatableObject<string> NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                if (object.Equals(NewPassword, value)) return;
                _newPassword = value;
                base.RaisePropertyChanged("NewPassword");
            }
        }
        private ValidatableObject<string> _password = new ValidatableObject<string>();

        public ValidatableObject<string> Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (object.Equals(Password, value)) return;
                _password = value;
                base.RaisePropertyChanged("Password");
            }
        }

        private ValidatableObject<string> _confirmPassword = new ValidatableObject<string>();

        /// <summary>
        /// Shared by registration and change password: compared against Password or NewPassword, or
        /// overwritten with them when the password is visible.
        /// </summary>
        public ValidatableObject<string> ConfirmPassword
        {
            get
            {
                return _confirmPassword;
            }
            set
            {
                if (object.Equals(ConfirmPassword, value)) return;
                _confirmPassword = value;
                base.RaisePropertyChanged("ConfirmPassword");
            }
        }

        private ValidatableObject<string> _voucherCode = new ValidatableObject<string>();

        /// <summary>
        /// Required only when VoucherCode.Validate actually runs, which ValidateRegistration skips
        /// when validateVoucher is false.
        /// </summary>
        public ValidatableObject<string> VoucherCode
        {
            get
            {
                return _voucherCode;
            }
            set
            {
                if (object.Equals(VoucherCode, value)) return;
                _voucherCode = value;
                base.RaisePropertyChanged("VoucherCode");
            }
        }

        private ValidatableObject<string> _membershipNo = new ValidatableObject<string>();

        public ValidatableObject<string> MemberShipNo
        {
            get
            {
                return _membershipNo;
            }
            set
            {
                if (object.Equals(MemberShipNo, value)) return;
                _membershipNo = value;
                base.RaisePropertyChanged("MemberShipNo");
            }
        }

        private string _idNumber;

        public string IDNumber
        {
            get
            {
                return _idNumber;
            }
            set
            {
                // Ordinal comparison, so a change of case alone counts as a new value.
                if (string.Equals(_idNumber, value, StringComparison.Ordinal)) return;
                _idNumber = value;

                // The first six characters are read as yyMMdd. For example, "8501150000000" gives
                // "850115", which is day 15 of month 01.
                if (value != null && value.Length >= 6)
                {
                    var dateStr = value.Substring(0, 6);
                    // On failure TryParseExact yields DateTime.MinValue. For example, "991345" has
                    // month 13, so DOB keeps its previous value.
                    DateTime.TryParseExact(dateStr, "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result);
                    if (result != DateTime.MinValue)
                        DOB = result;
                }

                // DOB is raised before IDNumber, because the date is derived from the new value
                // first.
                base.RaisePropertyChanged("IDNumber");
            }
        }

        private string _mobileNumber;

        public string MobileNumber
        {
            get
            {
                return _mobileNumber;
            }
            set
            {
                if (string.Equals(_mobileNumber, value, StringComparison.Ordinal)) return;
                _mobileNumber = value;
                base.RaisePropertyChanged("MobileNumber");
            }
        }

        private string _placeOfResidence;

        public string PlaceOfResidence
        {
            get
            {
                return _placeOfResidence;
            }
            set
            {
                if (string.Equals(_placeOfResidence, value, StringComparison.Ordinal)) return;
                _placeOfResidence = value;
                base.RaisePropertyChanged("PlaceOfResidence");
            }
        }

        private string _doctorName;

        public string DoctorName
        {
            get
            {
                return _doctorName;
            }
            set
            {
                if (string.Equals(_doctorName, value, StringComparison.Ordinal)) return;
                _doctorName = value;
                base.RaisePropertyChanged("DoctorName");
            }
        }

        private bool _idNumberRequired;

        public bool IdNumberRequired
        {
            get => _idNumberRequired;
            set
            {
                if (_idNumberRequired == value) return;
                _idNumberRequired = value;
                RaisePropertyChanged(nameof(IdNumberRequired));
            }
        }

        private bool _dobRequired;

        public bool DOBRequired
        {
            get => _dobRequired;
            set
            {
                if (_dobRequired == value) return;
                _dobRequired = value;
                RaisePropertyChanged(nameof(DOBRequired));
            }
        }

        private bool _mobileNumberRequired;

        public bool MobileNumberRequired
        {
            get => _mobileNumberRequired;
            set
            {
                if (_mobileNumberRequired == value) return;
                _mobileNumberRequired = value;
                RaisePropertyChanged(nameof(MobileNumberRequired));
            }
        }

        private DateTime? _DOB;

        public DateTime? DOB
        {
            get
            {
                return _DOB;
            }
            set
            {
                // Nullable comparison: two nulls are equal, and a null against a date is a change.
                if (DOB == value) return;
                _DOB = value;
                base.RaisePropertyChanged("DOB");
            }
        }

        private ICommand _loginCommand;

        public ICommand LoginCommand
        {
            get
            {
                // Created on first read and cached; canExecute always returns true, so the button
                // is never disabled by the command.
                if (_loginCommand == null)
                    _loginCommand = new Command(async () => await Login(),
                        () => { return true; });
                return _loginCommand;
            }
        }
        private ICommand _showRegisterCommand;

        public ICommand ShowRegisterCommand
        {
            get
            {
                if (_showRegisterCommand == null)
                    _showRegisterCommand = new Command(() =>
                        {
                            CarouselPosition = 1;
                        },
                        () => { return true; });
                return _showRegisterCommand;
            }
        }
        private ICommand _showForgotPasswordCommand;

        public ICommand ShowForgotPasswordCommand
        {
            get
            {
                if (_showForgotPasswordCommand == null)
                    _showForgotPasswordCommand = new Command(() =>
                        {
                            CarouselPosition = 2;
                        },
                        () => { return true; });
                return _showForgotPasswordCommand;
            }
        }

        private ICommand _showSignInCommand;

        public ICommand ShowSignInCommand
        {
            get
            {
                if (_showSignInCommand == null)
                    _showSignInCommand = new Command(() =>
                        {
                            CarouselPosition = 0;
                        },
                        () => { return true; });
                return _showSignInCommand;
            }
        }
        private ICommand _registerCommand;

        public ICommand RegisterCommand
        {
            get
            {
                if (_registerCommand == null)
                    _registerCommand = new Command(async () => { await Register(); },
                        () => { return true; });
                return _registerCommand;
            }
        }

        /// <summary>
        /// Expression-bodied property, so every read builds a new Command.
        /// </summary>
        public ICommand ChangePasswordCommand => new Command(async () =>
        {

            GettingThingsReady = true;
            // Validation runs with the overlay showing because it may wait for the profile
            // request.
            var valid = await ValidateChangePassword();

            if (!valid)
            {
                GettingThingsReady = false;
                return;
            }

            ProgressText = "Changing Password...";

            var changePasswordModel = new ChangePasswordModel()
            {
                OldPassword = Password.Value,
                NewPassword = NewPassword.Value,
                ConfirmPassword = ConfirmPassword.Value
            };
            // Uses tempAccessToken saved by Login, since the stored credentials were deleted when
            // the change was demanded.
            var changePasswordRequest = await _api.PostAsync<object>("api/user/changePassword", changePasswordModel, tempAccessToken);
            GettingThingsReady = false;

            if (!changePasswordRequest.Success)
            {
                // Shows the API's error text for eight seconds; the user stays on the
                // change-password slide.
                UserDialogs.Instance.Toast(changePasswordRequest.Error, TimeSpan.FromSeconds(8));
            }
            else
            {
                GettingThingsReady = true;
                ProgressText = "Logging In...";
                // Signs in again with the unchanged Username and the new password, storing fresh
                // tokens before the post-login steps run.
                var loginResult = await LoginAsync(Username.Value, NewPassword.Value);
                if (loginResult.LoginSuccess)
                {
                    // fromRegistration is false here, so the registration-only profile flag is not
                    // set.
                    await SuccessfullLoginAsync(false, loginResult);
                }
                GettingThingsReady = false;
            }
        });

        public Command ForgotPasswordCommand => new Command(async () =>
        {
            // Runs whatever rules Username currently holds, which depends on whether Register or
            // Login ran last and left emailRule attached.
            Username.Validate();
            if (Username.IsValid)
            {
                GettingThingsReady = true;
                ProgressText = "Requesting password";
                // Posted with an empty token because the user is not signed in.
                var test = await _api.PostAsync<object>("api/user/forgotPasswordPost", new { Username = Username.Value }, "");
                GettingThingsReady = false;
                if (test.Success)
                {
                    await UserDialogs.Instance.AlertAsync("Your password has been reset and a temporary password has been sent to you.");
                    // Returns to the sign-in slide and clears the password field so the temporary
                    // password can be typed.
                    ShowSignInCommand.Execute(null);
                    Password.Value = null;
                }
                else
                {
                    UserDialogs.Instance.Toast("Password reset failed.");
                }
            }
            else
            {
                UserDialogs.Instance.Toast("Please enter a valid username");
            }
        });

        public Command TermsAndConditionsCommand => new Command(async () =>
        {
            // Builds the terms page URL from the configured services API base and opens it in the
            // web view page.
            await CoreMethods.PushPageModel<WebViewPageModel>(
                Path.Combine(TokenClientService.Configuration.ServicesApi, "termsAndConditions.html"), true, true);
            return;
        });

        public Command PrivacyCommand => new Command(async () =>
        {
            // Only a null setting falls back to the default URL; an empty string is passed through
            // unchanged.
            var privacyUrl = ProjectSpecificSettings.PrivacyPolicyUrl ?? "https://privacy.example/legal/privacy-policy";

            // The tuple carries the URL and the page title, with the last two items null.
            await CoreMethods.PushPageModel<WebViewPageModel>(new Tuple<string, string, string, Command>(privacyUrl, "Privacy Policy", null, null), true,
                true);

            return;
        });

        /// <summary>
        /// Validates the registration fields then creates a user account and logs them in
        /// </summary>
        private async Task<bool> Register()
        {
            // Offline registration returns without any alert, unlike Login.
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                return false;
            }

            // Registration adds the shared email rule to Username; Login removes it again.
            _username.Validations.Add(emailRule);

            if (DisplayPreset != null)
            {
                // When both fields are shown, at least one of ID number or membership number must
                // be filled; both empty stops registration with an alert.
                if (DisplayPreset.ShowIdNumber && DisplayPreset.ShowMembershipNo)
                {
                    if (string.IsNullOrEmpty(IDNumber) && string.IsNullOrEmpty(MemberShipNo.Value))
                    {
                        UserDialogs.Instance.Alert("Please enter either an ID Number or a Membership Number");
                        return false;
                    }
                }
                // With a preset present the voucher is not validated, whatever the preset shows.
                if (!ValidateRegistration(validateVoucher: false))
                    return false;
            }
            else
            {
                if (!ValidateRegistration())
                    return false;
            }

            GettingThingsReady = true;
            ProgressText = "Registering...";
            // No user account exists yet, so the register call is authorised with a
            // client-credential token.
            var clientToken = await TokenClientService.RequestClientCredentialTokenAsync("");

            // The project id is part of the path. Username is trimmed while Email is sent as
            // typed, and a null MemberShipNo sends a null MembershipNo.
            var result = await _api.PostAsync<RegisterReturnDTO>($"api/patient/register/{Constants.Config.ProjectId}", new
            {
                Username = Username.Value.Trim(),
                Email = Username.Value,
                FirstName = FirstName.Value,
                LastName = LastName.Value,
                Password = Password.Value,
                ConfirmPassword = ConfirmPassword.Value,
                IDNumber,
                MobileNumber,
                DOB,
                PlaceOfResidence,
                DoctorName,
                VoucherCode = VoucherCode.Value,
                MembershipNo = MemberShipNo?.Value
            }, clientToken.AccessToken);

            // There are two failure levels: Success false means the call itself failed and shows a
            // generic alert, while Data.Result false means the server refused and shows its
            // message.
            if (result.Success)
            {
                if (!result.Data.Result)
                {
                    GettingThingsReady = false;
                    UserDialogs.Instance.Alert(result?.Data.ResultMessage);
                    return false;
                }
            }
            else
            {
                UserDialogs.Instance.Alert("An error occured");
                GettingThingsReady = false;
                return false;
            }

            // Registration ends with a login unless AutoSignIn is off, and always returns false.
            // Callers cannot tell success from failure by the return value.
            if (AutoSignIn)
                await Login(true);
            else
                CarouselPosition = 0;
            GettingThingsReady = false;
            return false;
        }

        /// <summary>
        /// Logs the user in using the Username and Password
        /// </summary>
        private async Task<bool> Login(bool fromRegistration = false)
        {
            // Login shows an alert when offline, then removes the registration-only rules so
            // sign-in does not apply them.
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Alert("No internet connection available");
                return false;
            }

            if (_username.Validations.Contains(emailRule))
                _username.Validations.Remove(emailRule);

            if (_password.Validations.Contains(passwordRule))
                _password.Validations.Remove(passwordRule);

            // Validate(true) checks only Username, so no password rule blocks sign-in; a wrong
            // password is caught by the token request.
            if (!Validate(true)) return false;


            GettingThingsReady = true;

            ProgressText = "Logging In...";

            // Moves back to the sign-in slide so the progress overlay is shown there.
            CarouselPosition = 0;

            var loginResult = await LoginAsync(Username.Value, Password.Value);

            if (loginResult.LoginSuccess)
            {
                // Asked only after LoginAsync has stored new tokens.
                var shouldChangePassword = await _api.GetAsync<bool>("api/user/passwordChangeRequired");
                if (shouldChangePassword.Success)
                {
                    if (shouldChangePassword.Data)
                    {
                        // The new slide goes after the three Init views, so its index is normally
                        // 3, and the carousel jumps there.
                        var changePasswordPartal = new ChangePasswordPartial() { BindingContext = this };
                        Views.Add(changePasswordPartal);
                        var index = Views.IndexOf(changePasswordPartal);
                        CarouselPosition = index;
                        IsUserInteractionEnabled = false;
                        GettingThingsReady = false;
                        UserDialogs.Instance.Toast("Please update your password");
                        // The token is kept in memory before the stored credentials are deleted,
                        // so ChangePasswordCommand can still call the API while the app is not
                        // signed in.
                        tempAccessToken = _cred.AccessToken;
                        await _cred.DeleteCredentials();
                    }

                    else
                    {
                        await SuccessfullLoginAsync(fromRegistration, loginResult);
                    }
                }
                else
                    GettingThingsReady = false;

            }

            GettingThingsReady = false;
            // Returns true once validation has passed, whether or not the sign-in succeeded.
            return true;
        }
        /// <summary>
        /// Use to login from this, use for login in 3rd party services
        /// </summary>
        /// <returns></returns>
        public async Task<LoginResult> LoginAsync(string Username, string Password)
        {
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = "No connectivity",
                    Message = "Could not connect to the server. There might be something wrong with your internet connection"
                });
                return new LoginResult(false, false);
            }

            // Resource-owner password grant: the user name and password are exchanged directly for
            // access and refresh tokens.
            var _tokenResponse = await TokenClientService.RequestResourceOwnerPasswordTokenAsync(Username, Password);

            if (_tokenResponse == null || _tokenResponse.IsError)
            {
                GettingThingsReady = false;
                UserDialogs.Instance.Alert("Could not log you in, check your username and password");
                return new LoginResult(false, false);
            }

            // Resolved from the container at call time instead of using the injected _cred field.
            ICredentialService CredentialsService = FreshIOC.Container.Resolve<ICredentialService>();

            // Any existing stored login is deleted, then the new tokens and password are saved.
            bool doCredentialsExist = await CredentialsService.DoCredentialsExist();
            // Deleting first means old tokens are never mixed with the new ones.
            if (doCredentialsExist)
            {
                await CredentialsService.DeleteCredentials();
            }

            await CredentialsService.SaveCredentials(Username: Username, Password: Password,
                AccessToken: _tokenResponse.AccessToken,
                RefreshToken: _tokenResponse.RefreshToken);

            return new LoginResult(true, true);
        }


        /// <summary>
        /// Each rule's ValidationMessage is the error text shown when that rule fails.
        /// </summary>
        private void AddValidations()
        {
            _firstName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Please enter your first name" });
            _lastName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Please enter your last name" });

            _username.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "A username is required." });
            // This email rule stays on Username permanently, separate from the emailRule field
            // that Register adds and Login removes.
            _username.Validations.Add(new IsValidEmailRule<string>() { ValidationMessage = "Username must be a valid mail" });

            _password.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "A password is required." });
            _password.Validations.Add(new IsPasswordValid<string>() { ValidationMessage = "Minimum length of 8 with at least one uppercase and one number" });

            _newPassword.Validations.Add(new IsPasswordValid<string>() { ValidationMessage = "Minimum length of 8 with at least one uppercase and one number" });
            
            // NewPassword gets both password rules at construction, unlike Password, which gets
            // passwordRule only during registration.
            _newPassword.Validations.Add(new PasswordValidation<string>());
                
            
            _voucherCode.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "A voucher code is Required." });
            

        }

        /// <summary>
        /// Validates login/Registeration fields
        /// </summary>
        private bool Validate(bool login = false)
        {
            Username.Validate();
            if (!login)
            {
                Password.Validate();
                FirstName.Validate();
                LastName.Validate();
                VoucherCode.Validate();
                if (!IsPasswordVisible)
                {
                    if (Password.Value != ConfirmPassword.Value)
                    {
                        // The mismatch error is set directly on ConfirmPassword, bypassing its
                        // rules.
                        ConfirmPassword.Errors = new List<string>() { "Passwords do not match" };
                        ConfirmPassword.IsValid = false;
                    }
                    else
                    {
                        ConfirmPassword.Errors = new List<string>();
                        ConfirmPassword.IsValid = true;
                    }
                }

                // The last clause reduces to IsPasswordVisible or ConfirmPassword.IsValid.
                return VoucherCode.IsValid && FirstName.IsValid && LastName.IsValid && Username.IsValid && Password.IsValid &&
                       (IsPasswordVisible || (!IsPasswordVisible && ConfirmPassword.IsValid));
            }

            return Username.IsValid;
        }

        /// <summary>
        /// Registration variant: it makes sure passwordRule is attached, and it lets the caller
        /// skip the voucher.
        /// </summary>
        private bool ValidateRegistration(bool login = false, bool validateVoucher = true)
        {
            Username.Validate();
            if (!login)
            {
                // The Contains check keeps the shared rule from being added twice across repeated
                // registrations.
                if (!_password.Validations.Contains(passwordRule))
                    _password.Validations.Add(passwordRule);

                Password.Validate();
                FirstName.Validate();
                LastName.Validate();
                if (validateVoucher)
                    VoucherCode.Validate();
                if (!IsPasswordVisible)
                {
                    if (Password.Value != ConfirmPassword.Value)
                    {
                        ConfirmPassword.Errors = new List<string>() { "Passwords do not match" };
                        ConfirmPassword.IsValid = false;
                    }
                    else
                    {
                        ConfirmPassword.Errors = new List<string>();
                        ConfirmPassword.IsValid = true;
                    }
                }
                else
                {
                    // With the password visible there is no separate confirmation, so the
                    // payload's ConfirmPassword is made to match.
                    ConfirmPassword.Value = Password.Value;
                }

                // With validateVoucher false the first clause is true whatever VoucherCode holds;
                // with it true, VoucherCode must be valid.
                return ((validateVoucher && VoucherCode.IsValid) || !validateVoucher) &&
                       FirstName.IsValid && LastName.IsValid && Username.IsValid && Password.IsValid &&
                       (IsPasswordVisible || (!IsPasswordVisible && ConfirmPassword.IsValid));
            }

            return Username.IsValid;
        }



        /// <summary>
        /// Validates ChangePassword Page
        /// </summary>
        private async Task<bool> ValidateChangePassword()
        {
            // The profile request starts before the local checks so the two overlap; it is skipped
            // once tempUser is cached.
            Task<IApiResponse<UserProfileDTO>> userTask = null;

            if (tempUser == null)
                userTask = _api.GetAsync<UserProfileDTO>("api/user/profile", tempAccessToken);

            Password.Validate();
            NewPassword.Validate();
            if (!IsPasswordVisible)
            {
                if (NewPassword.Value != ConfirmPassword.Value)
                {
                    // Here the mismatch error is put on NewPassword, the field the change-password
                    // slide validates.
                    NewPassword.Errors = new List<string>() { "Passwords do not match" };
                    NewPassword.IsValid = false;
                }
                else
                {
                    NewPassword.Errors = new List<string>();
                    // After the error list is cleared, the rules run again so rule failures still
                    // show when the passwords match.
                    NewPassword.Validate();
                }
            }
            else
            {
                ConfirmPassword.Value = NewPassword.Value;
            }

            try
            {
                if (userTask != null)
                {
                    var user = await userTask;

                    if (user.Success)
                    {
                        tempUser = user.Data;
                    }
                }

                // Case-insensitive containment checks. For example, first name "Anna" and new
                // password "Annabel9X" both lower to contain "anna", so the password is rejected.
                // If both names match, the last-name message replaces the first-name one.
                if (NewPassword.IsValid && tempUser != null)
                {
                    if (!string.IsNullOrEmpty(tempUser.Firstname) &&
                        NewPassword.Value.ToLower().Contains(tempUser.Firstname.ToLower()))
                    {
                        NewPassword.Errors = new List<string>()
                        {
                            "Passwords are not allowed to contain the user’s first name."
                        };
                        NewPassword.IsValid = false;
                    }
                    if (!string.IsNullOrEmpty(tempUser.Lastname) &&
                        NewPassword.Value.ToLower().Contains(tempUser.Lastname.ToLower()))
                    {
                        NewPassword.Errors = new List<string>()
                        {
                            "Passwords are not allowed to contain the user’s last name."
                        };
                        NewPassword.IsValid = false;
                    }
                }
            }
            catch
            {
            }

            return Password.IsValid && NewPassword.IsValid;
        }

        /// <summary>
        /// Profile cached across attempts so the name checks do not refetch it.
        /// </summary>
        private UserProfileDTO tempUser = null;
        /// <summary>
        /// Set by Login only when a password change is required, and read by the change-password
        /// request and the profile fetch.
        /// </summary>
        private string tempAccessToken = null;

        /// <summary>
        /// Tasks to run after a successful login or account registration
        /// </summary>
        public async Task SuccessfullLoginAsync(bool fromRegistration, LoginResult loginResult, bool addInitialSync = true)
        {
            GettingThingsReady = false;
            // Setting false first makes the true assignment raise a change notification even if
            // the flag was already true.
            GettingThingsReady = true;

            // Login continues whether or not storage access is granted.
            await CheckAllPermissions();

            if (loginResult.FirstTimeLogin)
            {
                _shell.ConsultationNavigationActive = false;
                // If the shell is not on Home, the selected consultation, patient and batch are
                // cleared and the list source is reset to Home.
                if (((ShellMasterDetailContainer)_shell).CurrentNavigation != NavigationItemTypes.Home)
                {
                    _selectedUser.ConsultationId = null;
                    _selectedUser.SelectedPatientId = null;
                    _selectedUser.ConsultationBatchId = null;
                    ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.Home, true);
                }

                _sync.ClearProgress();

                // Unsubscribing first keeps repeated logins from stacking duplicate handlers.
                MessagingCenter.Unsubscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage,
                    "Trigger");
                MessagingCenter.Subscribe<string, SyncActionProgress>(
                    MessagingCenterMessages.SyncDataServiceMessage, "Trigger",
                    (o, progress) =>
                    {
                        // Ignores empty totals and counts past the total.
                        if (progress.TotalCount > 0 && progress.CurrentCount <= progress.TotalCount)
                        {
                            // Dividing by TotalCount + 1 keeps the figure below 100. For example,
                            // 3 of 4 gives 3/5*100 = 60, and 4 of 4 gives 80.
                            var perc = ((double)progress.CurrentCount / ((double)progress.TotalCount + 1)) * 100;

                            // Updates only after the one-second delay and only when the figure
                            // rises.
                            if (UploadDelayComplete && perc > UploadPerc)
                            {
                                // Sync messages may arrive off the UI thread, so the bound
                                // properties are set on the main thread.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    UploadPerc = (int)Math.Round(perc, 0);
                                    UploadProgress = $"{UploadPerc}% complete";
                                });
                            }
                        }
                    });

                ProgressText = "Fetching config...";

                UploadProgress = "Calculating...";


                // Same unsubscribe-then-subscribe pattern; this handler shows each sync action's
                // friendly name, and names that are null or empty leave the text unchanged.
                MessagingCenter.Unsubscribe<string, SyncAction>(MessagingCenterMessages.SyncDataServiceMessage,
                    "StartSync");
                MessagingCenter.Subscribe<string, SyncAction>(
                    MessagingCenterMessages.SyncDataServiceMessage, "StartSync",
                    (a, sync) =>
                    {
                        if (!string.IsNullOrEmpty(sync.FriendlyName))
                        {
                            ProgressText = $"Fetching {sync.FriendlyName}...";
                        }
                    });

                // Not awaited: the delay runs on the main thread while the sync below proceeds.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(1000);
                    UploadDelayComplete = true;
                });

                // Static flag read by InitialSync, set before Run so it knows whether the user
                // just registered.
                InitialSync.UserRegistered = fromRegistration;

                if (addInitialSync) await new InitialSync().Run(false);
                
                // Three SyncData passes run in sequence, each awaited before the next, before
                // background syncing is allowed again and progress is cleared.
                await _sync.SyncData();
                await _sync.SyncData();
                await _sync.SyncData();
                _sync.SkipBackground = false;
                _sync.ClearProgress();

                _repoProvider.TriggerBackgroundSync();
            }

            // Runs on every successful login, not only the first. Hyphens are stripped from the
            // device id, so "ab-cd" becomes "abcd".
            MessageBrokerImplementation.Start(_cred.UserId.ToString(), _cred.DeviceId.Replace("-", ""),
                Constants.Config.AppName, Constants.Config.ProjectId, true, Constants.Config.FirebaseServerKey, App.UseWSO2);
            await _cyvovanRepo.GetProfileData();

            // After registration the current user is flagged as a new mobile device registration,
            // saved, and the profile reloaded to pick up the saved record.
            if (fromRegistration)
            {
                _cyvovanRepo.CurrentUser.NewMobileDeviceRegistration = true;
                await _repoProvider.InsertOrUpdate(_cyvovanRepo.CurrentUser);
                await _cyvovanRepo.GetProfileData();
            }

            _repoProvider.TriggerBackgroundSync();

            GettingThingsReady = false;
            _shell.ConsultationNavigationActive = true;
            // The shell is initialised before the root navigation is swapped, and the swap itself
            // runs on the main thread.
            _shell.InitShell();
            Device.BeginInvokeOnMainThread(() =>
            {
                CoreMethods.SwitchOutRootNavigation("DefaultNavigationService");
            });


        }

        /// <summary>
        /// Only storage permission is checked. If its status is anything other than Granted it is
        /// requested, and the request's result is not inspected.
        /// </summary>
        private async Task CheckAllPermissions()
        {
            var permissionStatus = new Dictionary<Permission, PermissionStatus>();
            permissionStatus.Add(Permission.Storage,
                await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage));
            if (permissionStatus.Count(o => o.Value != PermissionStatus.Granted) > 0)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
            }
        }
    }
}
