/*
 * Presents a patient's digital cabinet documents as a tappable list and opens each one according
 * to its type. It works either for one consultation or for everything linked to the selected
 * person. ViewIsAppearing reads the local SQLite store, merges and dedupes the cabinet rows into
 * Media, and sets the create and delete permission flags. Tap commands route an item to one of
 * several outputs: an image popup, the video page, in-app audio playback with a per-second status
 * timer, or the platform file opener. MasterLoading mirrors the menu page's loading flag through a
 * MessagingCenter subscription that exists only while the view is showing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FreshMvvm;
using DorveLor.Core.Controls;
using DorveLor.Core.Controls.Models;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.Navigation.CustomPages;
using CYVOVAN.Core.Models.Mobile;
using Repository;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Torretec.Interfaces;
using Torretec.Common.FormBuilder.PageModels;
using Torretec.Common.Helpers;
using Newtonsoft.Json;
using SMBLibrary;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;
using DorveLor.Providers.Interfaces;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// Page model whose mode is fixed by Init and whose list is rebuilt each time ViewIsAppearing
    /// runs, including after a delete.
    /// </summary>
    internal class DigitalCabinetPageModel : FreshBasePageModel
    {
        #region Fields
        /// <summary>
        /// Cast to the concrete ShellMasterDetailContainer elsewhere so the menu page's
        /// MainMasterPageModel can be reached for its loading flag and navigation commands.
        /// </summary>
        private IShellMasterDetailContainer _shell;
        private IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        private IWebApiComms _webApi;
        private ICredentialService _cred;
        private IAudioService _audio;
        private IFileProvider _fileProvider;
        private IMobileHelper _mobileHelper;
        private ISelectedUser _selectedUser;
        private ICommand _closeCommand;

        #endregion

        #region View
        private bool _canDeleteDigitalCabinet;
        public bool CanDeleteDigitalCabinet { get => _canDeleteDigitalCabinet; set { if (_canDeleteDigitalCabinet == value) return; _canDeleteDigitalCabinet = value; RaisePropertyChanged(nameof(CanDeleteDigitalCabinet)); } }
        private bool _canCreateDigitalCabinet;
        public bool CanCreateDigitalCabinet { get => _canCreateDigitalCabinet; set { if (_canCreateDigitalCabinet == value) return; _canCreateDigitalCabinet = value; RaisePropertyChanged(nameof(CanCreateDigitalCabinet)); } }
        private bool _isConsultationCabinet;
        public bool IsConsultationCabinet { get => _isConsultationCabinet; set { if (_isConsultationCabinet == value) return; _isConsultationCabinet = value; RaisePropertyChanged(nameof(IsConsultationCabinet)); } }

        /// <summary>
        /// The carousel stack is created here because the CarouselPosition setter pushes onto it
        /// and would otherwise hit a null stack.
        /// </summary>
        public DigitalCabinetPageModel(IShellMasterDetailContainer shell, IRepoService<SQLite.SQLiteAsyncConnection> repo, IWebApiComms webApi, ICredentialService cred, IAudioService audio, IFileProvider fileProvider, IMobileHelper mobileHelper, ISelectedUser selectedUser)
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cred = cred;
            _audio = audio;
            _fileProvider = fileProvider;

            CarouselStackPosition = new Stack<int>();
            _mobileHelper = mobileHelper;
            _selectedUser = selectedUser;
        }

        /// <summary>
        /// Built once and cached. It sets MasterLoading before handing navigation to the menu page
        /// model, so the loading indicator shows during the switch.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ??= new Xamarin.Forms.Command(async () =>
        {
            MasterLoading = true;
            // With no selected patient (null or empty id), or when running as the patient app, the
            // close goes home. Otherwise it returns to the patient view.
            if (_selectedUser.SelectedPatientId == null || _selectedUser.SelectedPatientId == Guid.Empty || _selectedUser.IsPatientApp)
            {
                ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).HomeCommand.Execute(null);
            }
            else
                ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).PatientCommand.Execute(null);
        }, () => true);

        /// <summary>
        /// Only the type of initData is checked. A boxed bool of either value turns on consultation
        /// mode, and any other value leaves the default list mode.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            if (initData is bool)
                IsConsultationCabinet = true;
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Seeds the flag from the menu page model's current state, then keeps it in step
            // through messages. ViewIsDisappearing removes this subscription.
            MasterLoading = ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).Loading;
            MessagingCenter.Instance.Subscribe<string, bool>("MasterLoading", "Loading",
                (o, i) =>
            {
                MasterLoading = i;
            });

            ((CustomWrappingPage)CurrentPage).BottomBarNav = _shell.GetPageMetaData();

            // Starts empty, so Media ends up empty if neither query returns rows.
            var filteredDigitalCabinets = new List<DigitalCabinet>();
            UserDialogs.Instance.ShowLoading("Loading...");

            // Consultation mode keeps only rows whose ReferenceId is the current consultation.
            // That id must also belong to one of the selected person's consultations, so a
            // consultation id for another patient yields nothing.
            if (IsConsultationCabinet)//if Consultation it only looks at folders relating to given consult
            {
                var consultations = await _repo.Database
                    .Table<Consultation>()
                    .Where(c => c.PatientId == _selectedUser.SelectedPersonId)
                    .ToListAsync();

                var consultationIds = consultations.Select(c => c.Id).ToList();

                filteredDigitalCabinets = await _repo.Database
                     .GetAllWithChildrenAsync<DigitalCabinet>(f => consultationIds.Contains(f.ReferenceId) && f.ReferenceId == _selectedUser.ConsultationId);
            }
            else
            {
                var consultations = await _repo.Database
                    .Table<Consultation>()
                    .Where(c => c.PatientId == _selectedUser.SelectedPersonId)
                    .ToListAsync();

                var consultationIds = consultations.Select(c => c.Id).ToList();

                // List mode takes rows referenced directly to the person plus rows referenced to
                // any of that person's consultations.
                var foldersForCurrentUserAndConsultations = await _repo.Database
                    .GetAllWithChildrenAsync<DigitalCabinet>(f => f.ReferenceId == _selectedUser.SelectedPersonId || consultationIds.Contains(f.ReferenceId));

                //Remove duplicate docs (same doc attached to multiple cabinets) by grouping on DigitalCabinetDocumentId, and filter out Signatures as they aren't used in this context
                filteredDigitalCabinets = foldersForCurrentUserAndConsultations
                    .Where(f => f.DigitalCabinetDocument != null && f.DigitalCabinetDocument.DocumentCategoryId != Constants.DocumentCategories.RawSignature)
                    .GroupBy(c => c.DigitalCabinetDocumentId)
                    .Select(d => d.First()).ToList();
            }

            var cabinetItems = new List<DigitalCabinetGenericListItem>();

            // Items are built newest DateStamp first. The title is the day/month/year date, a
            // space, then the friendly name. Missing documents fall back to Guid.Empty ids and a
            // null path.
            foreach (var folder in filteredDigitalCabinets.OrderByDescending(o => o.DateStamp))
            {
                cabinetItems.Add(new DigitalCabinetGenericListItem()
                {
                    Id = folder.Id,
                    Title = $"{folder.DateStamp:dd/MM/yyyy} {folder.FriendlyDocumentName}",
                    Detail = folder.Description,
                    DocumentCategoryId = folder.DigitalCabinetDocument?.DocumentCategoryId ?? Guid.Empty,
                    DigitalCabinetDocumentId = folder.DigitalCabinetDocument?.Id ?? Guid.Empty,
                    FilePath = folder.DigitalCabinetDocument?.FilePath
                });
            }

            // The distinct comparer and the final sort by the item's Date decide what Media
            // finally holds and in what order.
            Media = new ObservableCollection<DigitalCabinetGenericListItem>(
                cabinetItems.Distinct(new CompareDigitalCabinetGenericListItem()).ToList().OrderByDescending(doc => doc.Date));

            // Drives the empty-state display, because Media is replaced rather than cleared.
            HasMedia = Media.Count > 0;

            // Each flag is true when at least one of the user's permission entries matches the
            // code for the current mode and carries the needed right. The consultation cabinet and
            // the general cabinet use different permission codes.
            CanCreateDigitalCabinet = App.UserPermissionWithRights.Any(o => (int)o.Permission ==
                                                                            (IsConsultationCabinet ? 30 : 63) && o.Rights.HasFlag(PermissionRights.Create));
            CanDeleteDigitalCabinet = App.UserPermissionWithRights.Any(o => (int)o.Permission ==
                                                                            (IsConsultationCabinet ? 30 : 63) && o.Rights.HasFlag(PermissionRights.Delete));

            // Paired with the ShowLoading call above. It is reached only if every query completes
            // without throwing.
            UserDialogs.Instance.HideLoading();
        }

        private bool _masterLoading;
        public bool MasterLoading { get => _masterLoading; set { if (_masterLoading == value) return; _masterLoading = value; RaisePropertyChanged(nameof(MasterLoading)); } }

        /// <summary>
        /// Dropping the subscription here stops later loading messages from reaching this page
        /// model after it leaves the screen.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            MessagingCenter.Instance.Unsubscribe<string, bool>("MasterLoading", "Loading");
        }

        private bool _isPlaying;
        /// <summary>
        /// Set true when audio starts and false by the finish event. The playback timer reads it
        /// each tick to decide whether to keep running.
        /// </summary>
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                if (_isPlaying == value) return;
                _isPlaying = value;
                RaisePropertyChanged(nameof(IsPlaying));
            }
        }

        /// <summary>
        /// Flag to indicate there are sick letters to view
        /// </summary>
        private bool _hasSickLetters;
        public bool HasSickLetters
        { get => _hasSickLetters; set { if (_hasSickLetters == value) return; _hasSickLetters = value; RaisePropertyChanged(nameof(HasSickLetters)); } }

        /// <summary>
        /// Flag to indicate there are media items to view
        /// </summary>
        private bool _hasMedia;
        public bool HasMedia
        { get => _hasMedia; set { if (_hasMedia == value) return; _hasMedia = value; RaisePropertyChanged(nameof(HasMedia)); } }

        /// <summary>
        /// Flag to indicate there are referrals to view
        /// </summary>
        private bool _hasReferrals;
        public bool HasReferrals
        { get => _hasReferrals; set { if (_hasReferrals == value) return; _hasReferrals = value; RaisePropertyChanged(nameof(HasReferrals)); } }

        /// <summary>
        /// Flag to indicate there are prescriptions to view
        /// </summary>
        private bool _hasPrescriptions;
        public bool HasPrescriptions
        { get => _hasPrescriptions; set { if (_hasPrescriptions == value) return; _hasPrescriptions = value; RaisePropertyChanged(nameof(HasPrescriptions)); } }

        private ObservableCollection<DigitalCabinetGenericListItem> _sickLetters;
        public ObservableCollection<DigitalCabinetGenericListItem> SickLetters
        {
            get
            {
                return _sickLetters;
            }
            set
            {
                // The property and the field hold the same reference, so this check stops a repeat
                // assignment from raising a notification. The same pattern applies to the other
                // collection setters below.
                if (Equals(SickLetters, value)) return;
                _sickLetters = value;
                RaisePropertyChanged(nameof(SickLetters));
            }
        }

        private ObservableCollection<DigitalCabinetGenericListItem> _prescriptions;
        public ObservableCollection<DigitalCabinetGenericListItem> Prescriptions
        {
            get
            {
                return _prescriptions;
            }
            set
            {
                if (Equals(Prescriptions, value)) return;
                _prescriptions = value;
                RaisePropertyChanged(nameof(Prescriptions));
            }
        }

        private ObservableCollection<DigitalCabinetGenericListItem> _referrals;
        public ObservableCollection<DigitalCabinetGenericListItem> Referrals
        {
            get
            {
                return _referrals;
            }
            set
            {
                if (Equals(Referrals, value)) return;
                _referrals = value;
                RaisePropertyChanged(nameof(Referrals));
            }
        }

        private ObservableCollection<DigitalCabinetGenericListItem> _media;
        /// <summary>
        /// Replaced as a whole on every ViewIsAppearing run, so bindings receive one change
        /// notification per refresh.
        /// </summary>
        public ObservableCollection<DigitalCabinetGenericListItem> Media
        {
            get
            {
                return _media;
            }
            set
            {
                if (Equals(Media, value)) return;
                _media = value;
                RaisePropertyChanged(nameof(Media));
            }
        }

        private DigitalCabinetGenericListItem _selectedDocItem;
        /// <summary>
        /// Selecting an item both stores it and opens its file. Setting it to null only clears the
        /// selection and opens nothing.
        /// </summary>
        public DigitalCabinetGenericListItem SelectedDocItem
        {
            get
            {
                return _selectedDocItem;
            }
            set
            {
                if (Equals(_selectedDocItem, value)) return;
                {
                    _selectedDocItem = value;
                    RaisePropertyChanged(nameof(SelectedDocItem));

                    if(value == null)
                        return;

                    // The stored path is first mapped through the mobile helper. An empty result
                    // means there is no file to open, so nothing is launched.
                    var filePath = _mobileHelper.GetCorrectPathForFile(value.FilePath);
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        // The launcher call runs on a task that is not awaited, so the setter
                        // returns before the file viewer appears.
                        Task.Factory.StartNew(async () => {
                            await Launcher.OpenAsync(new OpenFileRequest{ File = new ReadOnlyFile(filePath)});
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The popup binds straight to the tapped item. Pushing happens on the main thread because
        /// popup navigation touches the UI.
        /// </summary>
        private void ViewSelectedImage(DigitalCabinetGenericListItem pic)
        {
            var popup = new Views.Popup.PictureViewPopup();
            popup.BindingContext = pic;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PushAsync(popup);
            });
        }

        /// <summary>
        /// The path goes to VideoPageModel as its init data. An empty path leaves navigation
        /// untouched.
        /// </summary>
        private void PlayVideo(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath))
                this.CoreMethods.PushPageModel<VideoPageModel>(filePath);
        }

        /// <summary>
        /// Reads the duration first, then starts playback and hooks the finish event, and only then
        /// starts a one-second timer.
        /// </summary>
        private void PlayAudioFile(string filePath)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // This call and the play call sit inside the try, so if either throws, the
                    // catch shows the empty voice note toast instead of crashing.
                    string duration = _audio.GetVoiceNoteLength(filePath);
                    _audio.PlayVoiceNote(filePath);
                    _audio.OnFinishedPlayingEvent += _player_OnFinishedPlayingEvent;
                    IsPlaying = true;
                    TimeSpan t = new TimeSpan(0, 0, 0);
                    // The callback returns IsPlaying, so the timer stops on the first tick after
                    // the finish event clears it. After 65 ticks t is 1:05, and the status shows
                    // "Playing 01:05 / " followed by the duration string.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        t += TimeSpan.FromSeconds(1);
                        if (IsPlaying)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                PlayingStatus = "Playing " + t.ToString(@"mm\:ss") + " / " + duration;
                            });
                        }
                        return IsPlaying;
                    });
                }
                catch (Exception e)
                {
                    UserDialogs.Instance.Toast("Voice note does not contain any content");
                }
            });
        }

        /// <summary>
        /// The player on on finished playing event.
        /// To dispatch to the Forms UI thread
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="bool"/> instance containing the event data.</param>
        private void _player_OnFinishedPlayingEvent(object sender, bool e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsPlaying = false;
                PlayingStatus = "";
            });
        }
        /// <summary>
        /// Relative to views navigating when tapping on media items in the digital cabinet
        /// Will forward the user to correct page based on the file extension
        /// </summary>
        /// <param name="item">Item.</param>
        private void SelectDigitalCabinetItem(DigitalCabinetGenericListItem item)
        {
            // The resolved path is written back onto the list item itself, so later taps on the
            // same item start from the mapped path.
            item.FilePath = _mobileHelper.GetCorrectPathForFile(item.FilePath);

            var filePath = item.FilePath;

            if (item.DocumentCategoryId == Constants.DocumentCategories.Media)
            {
                // Drops the dot and upper-cases the extension so matching ignores case. For
                // example, "clip.mov" becomes "MOV" and plays as video, while "scan.tif" becomes
                // "TIF" and shows the not-supported toast.
                var fileExt = Path.GetExtension(filePath).ToUpper().Replace(".", "");

                switch (fileExt)
                {
                    case "WAV"://VoiceNote
                        PlayAudioFile(filePath);
                        break;
                    case "MP4"://Video
                    case "MOV"://Video
                        PlayVideo(filePath);
                        break;
                    case "JPG"://Picture
                    case "PNG"://Picture
                        ViewSelectedImage(item);
                        break;
                    default:
                        UserDialogs.Instance.Toast(fileExt + " Not supported yet");
                        break;
                }
            }
            else
            {
                // Non-media documents need a path. An exception from the provider is reported as a
                // missing PDF viewer.
                if (!string.IsNullOrEmpty(filePath))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            _fileProvider.OpenFile(filePath);
                        }
                        catch (Exception e)
                        {
                            UserDialogs.Instance.Toast("Please download pdf viewer to view files");
                        }
                    });
                }
                else
                    UserDialogs.Instance.Toast("No file to open");
            }
        }

        private string _playingStatus;
        public string PlayingStatus
        {
            get
            {
                return _playingStatus;
            }
            set
            {
                // Ordinal comparison means only an exact text change raises a notification, which
                // happens at most once a second during playback.
                if (string.Equals(_playingStatus, value, StringComparison.Ordinal)) return;
                _playingStatus = value;
                RaisePropertyChanged(nameof(PlayingStatus));
            }
        }
        private int _carouselPosition;
        /// <summary>
        /// Bound to the carousel. Each real change is also pushed onto CarouselStackPosition, so
        /// moving 0 to 2 to 1 pushes 2 then 1.
        /// </summary>
        public int CarouselPosition
        {
            get { return _carouselPosition; }
            set
            {
                if (_carouselPosition == value) return;
                _carouselPosition = value;
                RaisePropertyChanged(nameof(CarouselPosition));
                CarouselStackPosition.Push(value);
            }
        }

        private Stack<int> _carouselStackPosition;
        /// <summary>
        /// Keeps the history of carousel positions, most recent on top. Positions are only added
        /// here, through the CarouselPosition setter.
        /// </summary>
        public Stack<int> CarouselStackPosition
        {
            get { return _carouselStackPosition; }
            set { if (Equals(CarouselStackPosition, value)) return; _carouselStackPosition = value; RaisePropertyChanged(nameof(CarouselStackPosition)); }
        }

        #endregion

        #region Control Events
        #region Command
        /// <summary>
        /// Command to run when a document in the list view is tapped
        /// </summary>
        public Xamarin.Forms.Command ImageTappedCommand
        {
            // A new command object is created on every read of the property. Each tap passes the
            // bound list item to SelectDigitalCabinetItem.
            get => new Xamarin.Forms.Command<DigitalCabinetGenericListItem>(async (item) =>
            {
                SelectDigitalCabinetItem(item);
            });
        }
        #region Add Document
        public System.Windows.Input.ICommand AddDocumentCommand
        {
            get => new Xamarin.Forms.Command(async () =>
            {
                // The tuple carries the cabinet mode and a null id, which the detail page receives
                // as its init data. The edit action below passes an item id in the same slot.
                await this.CoreMethods.PushPageModel<Core.PageModels.DigitalCabinetDetailPageModel>(new Tuple<bool, Guid?>(IsConsultationCabinet, null));
            });
        }
        #endregion
        #region DocumentFilterButton

        /// <summary>
        /// Command to run when the filter bar is tapped
        /// </summary>
        private ICommand _fileTypeSelected;
        public ICommand FileTypeSelected
        {
            get
            {
                if (_fileTypeSelected == null)
                {
                    // The command parameter must be an integer string, because it goes through
                    // int.Parse. For example, "2" sets CarouselPosition to 2.
                    _fileTypeSelected = new Xamarin.Forms.Command<string>((pos) =>
                    {
                        //This will update the carousel position which will in turn update the header above and scroll the carousel - see xaml for databinding
                        CarouselPosition = int.Parse(pos);
                    });
                }

                return _fileTypeSelected;
            }
        }
        #endregion

        #region Old Command
        private ICommand _cabinetItemTappedCommand;
        public ICommand CabinetItemTappedCommand
        {
            get
            {
                if (_cabinetItemTappedCommand == null)
                {
                    _cabinetItemTappedCommand = new Xamarin.Forms.Command(async (object item) =>
                    {
                        var curItem = (DigitalCabinetGenericListItem)item;

                        // The returned text is compared against the same literal button labels in
                        // the switch below. Cancel or dismissing the sheet falls to the default
                        // branch.
                        var result = await this.CoreMethods.DisplayActionSheet("Actions", "cancel", null, new string[] { "Open Document", "View / Edit Details", "Delete"});

                        switch (result)
                        {
                            case "Open Document":
                                await Xamarin.Essentials.Launcher.OpenAsync(new OpenFileRequest{ File = new ReadOnlyFile(curItem.FilePath)});
                                break;
                            case "View / Edit Details":
                                await this.CoreMethods.PushPageModel<Core.PageModels.DigitalCabinetDetailPageModel>(new Tuple<bool, Guid?>(IsConsultationCabinet, curItem.Id));
                                break;
                            case "Delete":
                                // The two guards run in order: a read-only consultation blocks
                                // deletion first, then the CanDeleteDigitalCabinet flag from
                                // ViewIsAppearing is checked.
                                if (IsConsultationCabinet && _selectedUser.ConsultationReadOnly)
                                {
                                    UserDialogs.Instance.Toast("Cannot delete - Consultation readonly.");
                                    return;
                                }
                                if (!CanDeleteDigitalCabinet)
                                {
                                    UserDialogs.Instance.Toast("Cannot delete - You do not have delete perrmisions.");
                                    return;
                                }
                                bool confirm = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to delete this document?", "Confirm delete", "Delete", "Cancel");
                                if (confirm)
                                {
                                    // Re-reads the row by id so the repository delete gets the
                                    // stored entity with its ServerCreated value.
                                    var cabinet = await _repo.Database.Table<DigitalCabinet>().FirstAsync(o => o.Id == curItem.Id);
                                    await _repo.Delete(cabinet, cabinet.ServerCreated, cabinet.ServerCreated);
                                    // Calls ViewIsAppearing directly to reload Media and the
                                    // permission flags after the delete.
                                    ViewIsAppearing(this, null);
                                }
                                break;
                            default:
                                break;
                        }
                    });
                }
                return _cabinetItemTappedCommand;
            }
        }
        #endregion
        #endregion
        #endregion

        private object _selectedItemPicture;
        public object SelectedItemPicture
        {
            get { return _selectedItemPicture; }
            // Can only be assigned from code in this assembly; bindings can read it but not change
            // it.
            internal set
            {
                if (Equals(_selectedItemPicture, value)) return;
                _selectedItemPicture = value;
                RaisePropertyChanged(nameof(SelectedItemPicture));
            }
        }

        public class UrlResponse
        {
            public string url { get; set; }
        }
    }
}
