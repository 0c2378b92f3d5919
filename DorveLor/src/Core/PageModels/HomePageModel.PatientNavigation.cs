/*
 * Routes home-screen actions to patients, consultations and shell pages. Most actions set Loading
 * and then either send a "PatientSelectedMessage" through MessagingCenter, using a subject such as
 * "Selected", "SelectedFamily" or "SelectedConsultation" with a matching payload, or select a
 * shell page by the suffix of its identifier. QR scanning starts in OpenScanQRCode, which attaches
 * Popup_OnScanCompleted. That handler either checks a scanned patient id with the web API or
 * resolves the raw content through QRCodeHelper, saving and syncing any booking it finds before
 * navigating. ScanQRCodeMethod and OpenConsultationHistory pick a patient the same way: with no
 * profiles they show an alert, with one they use it directly, and with several they show an action
 * sheet.
 */
using FreshMvvm;
using SQLite;
using Repository;
using System;
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Collections.Generic;
using DorveLor.Core.Navigation.Containers;
using System.Linq;
using Torretec.Interfaces;
using Rg.Plugins.Popup.Services;
using DorveLor.Core.Helpers;
using Repository.Models.ViewModels;
using ZXing.Net.Mobile.Forms;
using ZXing.QrCode;
using Acr.UserDialogs;
using ZXing.Common;
using ZXing;
using Torretec.Common;
using CYVOVAN.Core.Models.Mobile;
using Plugin.LocalNotifications;
using Plugin.FirebasePushNotification;
using Microsoft.AppCenter.Crashes;
using DorveLor.Core.Providers;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using DorveLor.Providers.Interfaces;
using Torretec.Common.Sync;
using DorveLor.Core.Views.Popup;

namespace DorveLor.Core.PageModels
{
    public partial class HomePageModel : FreshBasePageModel
    {
        /// <summary>
        /// Handles results from ScanQRCodePopup in one of two ways. A non-empty PatientId is
        /// checked against the server; any other non-null result has its Content parsed locally.
        /// </summary>
        private void Popup_OnScanCompleted(object sender, Repository.Models.QRCodeResult e)
        {
            if (e?.PatientId != null && e.PatientId != Guid.Empty)
            {
                // Clears the last checked patient before the server lookup begins.
                _patientCreds.LatestPatientChecked = null;
                Task.Run(async() =>
                {
                    // Passes the selected project id under the key "project" so the existence and
                    // permission check is scoped to the current project.
                    var patientExists = await _webApi.GetAsync<PatienSearchResult>($"api/patient/exists/{e.PatientId}", "", false, false, new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
                    if (patientExists.Success)
                    {
                        // A successful response is split into three outcomes: the patient does not
                        // exist, the patient exists and may be viewed, or the patient exists but
                        // viewing is not allowed.
                        if (!patientExists.Data.PatientExists)
                        {
                            UserDialogs.Instance.Alert($"{App.PatientDisplayName} does not exist", $"Could not find {App.PatientDisplayName}");
                        }
                        else
                        {
                            if (patientExists.Data.AllowedToViewPatient)
                            {
                                // Runs inside Task.Run, so the message is sent from the main
                                // thread.
                                Device.BeginInvokeOnMainThread((() =>
                                {
                                    Guid patientId = (Guid)e.PatientId;
                                    Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "Selected", patientId);
                                }));
                            }
                            else
                            {
                                if (!patientExists.Data.AllowedToViewPatient)
                                {
                                    UserDialogs.Instance.Alert($"You are not allowed to view this patient.", $"Action not allowed");
                                    return;
                                }
                            }
                        }
                               
                    }
                    else
                    {
                        // If the lookup itself does not succeed, the scanned patient is still
                        // selected, so the flow goes on without the server's answer.
                        Device.BeginInvokeOnMainThread((() =>
                        {
                            Guid patientId = (Guid)e.PatientId;
                            Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "Selected", patientId);
                        }));

                        return;
                    }
                });
            }
            else
            {
                // Reached when the result is null, or when its PatientId is null or Guid.Empty.
                if (e == null)
                {
                    UserDialogs.Instance.Alert("Could not find valid QR Code");
                    return;
                }

                // Shows the loading state while CreateOrOpenPatient runs, and clears it as soon as
                // that call returns.
                Loading = true;

                Task.Factory.StartNew(async () =>
                {
                    // A null result means the content was not recognised. Item1 true means data
                    // was populated and the profile of the patient in Item2 is opened. Otherwise
                    // Item3 holds a booking, or null when the patient has no booking.
                    var patient = await QRCodeHelper.CreateOrOpenPatient(_repo, e.Content, _webApi, _sync);
                    Loading = false;
                    if (patient == null)
                    {
                        UserDialogs.Instance.Alert("Could not find valid QR Code");

                        return;
                    }
                    else if (patient.Item1)
                    {
                        UserDialogs.Instance.Toast("Data populated");
                        Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "OpenPatientProfile", patient.Item2.Id);
                        return;
                    }
                    else
                    {
                        // On tablets, waits 300 ms before the toast and the navigation below.
                        if(Device.Idiom == TargetIdiom.Tablet) await Task.Delay(300);
                        if (patient.Item3 == null)
                        {
                            UserDialogs.Instance.Toast("Patient found without booking");
                            Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "Selected", patient.Item2.Id);
                        }
                        else
                        {
                            UserDialogs.Instance.Toast($"Booking found");
                            patient.Item3.Status = 2;
                            // The booking is saved with its new status before any sync or
                            // navigation. A booking whose PartyId is null is saved and toasted,
                            // but nothing is navigated.
                            await _repo.InsertOrUpdate(patient.Item3, true);
                            if (patient.Item3.PartyId != null)
                            {
                                // SelectedPatientId is set first because the sync action below
                                // uses it as AffectedId.
                                _patientCreds.SelectedPatientId = patient.Item3.PartyId;
                                var patientBannerSyncAction = new SyncAction
                                {
                                    FromBroker = true,
                                    CustomSyncType = Constants.CustomSyncActions.PatientBanner,
                                    AffectedId = _patientCreds.SelectedPatientId
                                };

                                // The PatientBanner action is stored, then passed as a one-item
                                // list so it syncs right away.
                                await _repo.Insert(patientBannerSyncAction);
                                await _sync.SyncData(new List<SyncAction> { patientBannerSyncAction });
                                // Opens the patient profile when the booking asks for it or has no
                                // consultation. Otherwise it goes straight to the consultation.
                                // For example, OpenPatient false with a ConsultationId set leads
                                // to "SelectedConsultation".
                                if (patient.Item3.OpenPatient == true || patient.Item3.ConsultationId == null)
                                {
                                    if (patient.Item3.ConsultationId != null)
                                    {
                                        // When the profile opens and a consultation also exists,
                                        // the consultation is queued in PendingConsultationToOpen
                                        // rather than opened now.
                                        _patientCreds.PendingConsultationToOpen = new SelectedConsultationModel(
                                            _patientCreds.SelectedPatientId, patient.Item3.ConsultationId,
                                            patient.Item3.ConsultationTypeId);
                                    }

                                    Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage",
                                        "OpenPatientProfile", (Guid)patient.Item3.PartyId);
                                }
                                else
                                {
                                    _patientCreds.ConsultationId = patient.Item3.ConsultationId;
                                    Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage",
                                        "SelectedConsultation",
                                        new SelectedConsultationModel(patient.Item3.PartyId, (Guid)patient.Item3.ConsultationId,
                                        null));
                                }
                            }
                        }

                        return;
                    }
                });
            }
        }

        public ObservableCollection<HomeItem> HomeItems
        {
            get { return _homeItems; }
            set
            {
                // Raises PropertyChanged only when a different collection is assigned; assigning
                // the same one does nothing.
                if (Equals(HomeItems, value)) return;
                _homeItems = value;
                RaisePropertyChanged(nameof(HomeItems));
            }
        }

        public bool ShowQRCodePopup
        {
            get => _showQRCodePopup;
            set
            {
                if (_showQRCodePopup == value) return;
                _showQRCodePopup = value;
                RaisePropertyChanged(nameof(ShowQRCodePopup));
            }
        }

        public string QRCodeValue
        {
            get => _qrCodeValue;
            set
            {
                // Uses an ordinal comparison, so a value that differs only in case still counts as
                // a change and notifies.
                if (string.Equals(_qrCodeValue, value, StringComparison.Ordinal)) return;
                _qrCodeValue = value;
                RaisePropertyChanged(nameof(QRCodeValue));
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command. Before opening the dialer, the command
        /// waits 250 ms and then uses the project's emergency number.
        /// </summary>
        public  Command EmergencyCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        await Task.Delay(250);
                        PhoneDialer.Open(ProjectSpecificSettings.EmergencyNumber);
                    }
                    catch (ArgumentNullException anEx)
                    {
                        // Number was null or white space
                    }
                    catch (FeatureNotSupportedException ex)
                    {
                        // Phone Dialer is not supported on this device.
                    }
                    catch (Exception ex)
                    {
                        // Other error has occurred.
                    }
                });
            }

        }

        /// <summary>
        /// When the page is left, banners are reloaded on a background task through
        /// LoadBannersOnMainThread.
        /// </summary>
        void PageModel_LeavingPage(object sender, EventArgs o)
        {
            Task.Factory.StartNew(async() =>
            {
                await LoadBannersOnMainThread();
            });
        }

        /// <summary>
        /// Starts from the answer's StringValue. A GuidValue replaces it whenever the lookup group
        /// is present in multiInstanceLookups; the result is then the Name of the matching lookup
        /// value. For example, StringValue "abc" with a GuidValue that matches nothing in a present
        /// group returns null, not "abc".
        /// </summary>
        private string ExtractAnswerValue(QuestionnaireItemPropertyItemAnswer mainSettingQuestionnaireItemPropertyItemAnswer, Dictionary<Guid, List<QuestionnaireLookupValue>> multiInstanceLookups, Guid? questionnaireLookupGroupId, Dictionary<Guid, string> multiInstanceIdentifiers, Guid answerGroupId)
        {
            string answerValue = null;
            if (!string.IsNullOrEmpty(mainSettingQuestionnaireItemPropertyItemAnswer.StringValue))
                answerValue = mainSettingQuestionnaireItemPropertyItemAnswer.StringValue;
            if (mainSettingQuestionnaireItemPropertyItemAnswer.GuidValue != null &&
                questionnaireLookupGroupId != null &&
                multiInstanceLookups.ContainsKey((Guid)questionnaireLookupGroupId))
                answerValue = multiInstanceLookups[(Guid)questionnaireLookupGroupId].FirstOrDefault(o =>
                    o.QuestionnaireLookupValueId == mainSettingQuestionnaireItemPropertyItemAnswer.GuidValue)?.Name;
            return answerValue;
        }

        /// <summary>
        /// Lists the display names of the profiles. Cancelling gives null, and a chosen name is
        /// mapped back to the key of the first entry with that value, so duplicate names resolve to
        /// the earliest entry.
        /// </summary>
        async Task<Guid?> RequestPatientId()
        {
            var chosenPatientResult = await CoreMethods.DisplayActionSheet("Select Patient", null, null, UserProfileOptions.Values.ToArray());
            if(chosenPatientResult == null) return null;
            return UserProfileOptions.FirstOrDefault(o=>o.Value == chosenPatientResult).Key;
        }

        /// <summary>
        /// Shows the chosen patient's id as a QR code by setting the bindable ShowQRCodePopup and
        /// QRCodeValue properties.
        /// </summary>
        async void ScanQRCodeMethod()
        {
            if (UserProfiles.Count == 0)
            {
                ShowProfileRequired();
                return;
            }
            
            Guid? patientId;
            if (UserProfiles.Count > 1)
            {
                patientId = await RequestPatientId();
            }
            else
            {
                patientId = UserProfiles.First().Id;
            }
            if (patientId == null) return;
            ZXingBarcodeImageView qrCode = new ZXingBarcodeImageView
            {
                BarcodeFormat = BarcodeFormat.QR_CODE,
                BarcodeOptions = new QrCodeEncodingOptions
                {
                    Height = 300,
                    Width = 300,
                },
                BarcodeValue = patientId.ToString(),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            qrCode.WidthRequest = 300;
            qrCode.HeightRequest = 300;
            ShowQRCodePopup = true;
            QRCodeValue = patientId.ToString();
        }

        private void ShowProfileRequired()
        {
            UserDialogs.Instance.Alert($"You are required to complete your profile first", "Profile Required");
        }

        void OpenMyDetails()
        {
            Loading = true;
            // Sends the user's own id only when no profile already has that id; otherwise it sends
            // Guid.Empty. For example, if the user already appears in UserProfiles, the payload is
            // (Guid.Empty, null).
            Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedFamily", new Tuple<Guid?, string>(UserProfiles.Count(o => o.Id == _cred.UserId) == 0 ? _cred.UserId : Guid.Empty, null));
        }

        void OpenNewPatient()
        {
            Loading = true;
            // Sends Guid.Empty as the selected patient id.
            Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "Selected", Guid.Empty);
        }

        bool IsCustomAddPatientCategory(SeperateQuestionnaireCategories o)
        {
            // True only when all three hold: the group is in CustomAddPatientGroups, the
            // category's TypeId is 4, and MobileGroupHeader is not empty.
            return CustomAddPatientGroups.Contains(o.Grp.Id) && o.Cat.TypeId == 4 && !string.IsNullOrEmpty(o.MobileGroupHeader);
        }

        HomeItem CreateCustomAddPatientItem(SeperateQuestionnaireCategories o)
        {
            var item = new HomeItem
            {
                Title = o.ButtonText,
                FAIcon = "\uf234",
                Group = profileGroup
            };
            item.BackgroundColor = (Color)Application.Current.Resources["AccentColor"];
            item.Command = new Command(() =>
            {
                Loading = true;
                // For groups marked Multiple, each tap passes a fresh Guid; other groups pass null
                // in that position.
                Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedNonLinked", new SelectedConsultationModel(null, null, null, null, o.Cat.Id, o.Grp.Multiple == true ? Guid.NewGuid() : (Guid?)null));
            });
            return item;
        }

        void OpenPatientSearch()
        {
            Loading = true;
            // The shell page is chosen from its metadata: its NavTypes must include the current
            // navigation, and its identifier must end with "Search|" followed by the plural
            // display name. The first match, or null, is passed to SetSelectedNavItem.
            var shell = (ShellMasterDetailContainer)_shell;
            var shellPageSelected = shell.PageMetaData.ToList().FirstOrDefault(o =>
                o.NavTypes.Contains(shell.CurrentNavigation) &&
                o.Identifier.EndsWith($"Search|{App.PatientDisplayNameMultiple}"));
            shell.SetSelectedNavItem(shellPageSelected, true);
        }

        void OpenScheduledConsultations()
        {
            Loading = true;
            var shell = (ShellMasterDetailContainer)_shell;
            var shellPageSelected = shell.PageMetaData.ToList().FirstOrDefault(o => o.Identifier.EndsWith("Scheduled Consultations"));
            shell.SetSelectedNavItem(shellPageSelected, true);
        }

        void OpenScheduledBookings()
        {
            Loading = true;
            var shell = (ShellMasterDetailContainer)_shell;
            var shellPageSelected = shell.PageMetaData.ToList().FirstOrDefault(o => o.Identifier.EndsWith("Scheduled Bookings"));
            shell.SetSelectedNavItem(shellPageSelected, true);
        }

        void OpenScanQRCode()
        {
            // Creates a new popup on each call. Removing the handler before adding it makes sure
            // it is attached once. The push runs on the main thread.
            ScanQRCodePopup popup = new ScanQRCodePopup();
            popup.OnScanCompleted -= Popup_OnScanCompleted;
            popup.OnScanCompleted += Popup_OnScanCompleted;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PushAsync(popup);
            });
        }

        void OpenPatientListScanner()
        {
            Loading = true;
            var shell = (ShellMasterDetailContainer)_shell;
            // If the plural display name is null, the suffix falls back to "", which every
            // identifier ends with, so the first page in PageMetaData is chosen.
            var shellPageSelected = shell.PageMetaData.ToList().FirstOrDefault(o => o.Identifier.EndsWith(App.PatientDisplayNameMultiple ?? ""));
            shell.SetSelectedNavItem(shellPageSelected, true);
            var menuPageModel = (MainMasterPageModel)shell._menuPage.BindingContext;
            // Moves the menu selection only when the chosen page is one of the menu's items.
            if (menuPageModel.Items.Contains(shellPageSelected))
                menuPageModel.SelectedItem = shellPageSelected;
            Device.BeginInvokeOnMainThread(() =>
            {
                // On the main thread, the chosen page is shown as Detail if it is not already.
                // Then, if that detail is a NavigationPage whose current page is bound to
                // PatientListPageModel, its barcode command is started.
                if (shell.Detail != shell.Pages[shellPageSelected.Identifier])
                    shell.Detail = shell.Pages[shellPageSelected.Identifier];
                if (shell.Detail is NavigationPage navigationPage && navigationPage.CurrentPage.BindingContext is PatientListPageModel patientListPageModel)
                    patientListPageModel.BarCodeCommand.Execute(null);
            });
        }

        bool IsSingleInstanceCategory(SeperateQuestionnaireCategories category)
        {
            return SingleInstances.Contains(category.Grp.Id);
        }

        HomeItem CreateActiveConsultationItem(Consultation o)
        {
            // The title shows the consultation timestamp as day/month/year with 24-hour time, then
            // the type name, which is left blank when ConsultationType is null.
            return new HomeItem
            {
                Title = $"{o.Datestamp:dd/MM/yyyy HH:mm} - {o.ConsultationType?.Name}",
                FAIcon = "\uf0f0",
                Group = activeConsultationsGroup,
                Command = new Command(() =>
                {
                    Loading = true;
                    Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(o.PatientId, o.Id, null));
                })
            };
        }

        HomeItem CreateProfileItem(Patient o)
        {
            var item = new HomeItem
            {
                Title = $"{o.FirstName} {o.LastName}",
                FAIcon = "\uf4ff",
                Group = profileGroup
            };
            item.BackgroundColor = (Color)Application.Current.Resources["AccentColor"];
            item.Command = new Command(() =>
            {
                Loading = true;
                // The "SelectedFamily" message is sent from the main thread with the profile's id
                // and no second value.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedFamily", new Tuple<Guid?, string>(o.Id, null));
                });
            });
            return item;
        }

        int ConsultationTypeOrder(ConsultationType o)
        {
            // Gives a sort key: -1 for types flagged true in QuestionnaireCategories, and 1 for
            // types that are unflagged or absent. Sorted ascending, the flagged types come first.
            return QuestionnaireCategories.ContainsKey(o.Id) && QuestionnaireCategories[o.Id] ? -1 : 1;
        }

        /// <summary>
        /// Chooses a patient in the same way as ScanQRCodeMethod, then sends "Consultation History"
        /// as the second tuple item next to the chosen id.
        /// </summary>
        async void OpenConsultationHistory()
        {
            if (UserProfiles.Count == 0)
            {
                ShowProfileRequired();
                return;
            }

            Guid? patientId;
            if (UserProfiles.Count > 1)
            {
                patientId = await RequestPatientId();
            }
            else
            {
                patientId = UserProfiles.First().Id;
            }
            if (patientId == null) return;
            Loading = true;
            Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedFamily", new Tuple<Guid?, string>(patientId, "Consultation History"));
        }
    }
}
