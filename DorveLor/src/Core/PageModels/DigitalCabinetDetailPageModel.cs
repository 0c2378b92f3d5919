/*
 * Backs a page that shows, attaches and saves one document in a digital cabinet, either for a
 * consultation or for the selected patient. Init receives a Tuple<bool, Guid?>: the flag picks the
 * context and the optional id loads an existing record in the background. ViewIsAppearing turns
 * the app-wide permission list into edit and delete flags. Camera, gallery or file choices all end
 * in CreateDigitalCabinet, which fills a consultation-side record, a patient-side record and the
 * document they share. SaveCommand then writes the document and one of the two records, queues a
 * sync and closes the page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common;
using Torretec.Interfaces;
using Repository;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    class DigitalCabinetDetailPageModel : FreshBasePageModel
    {
        private IShellMasterDetailContainer _shell;
        private IRepoService<SQLiteAsyncConnection> _repo;
        private IWebApiComms _webApi;
        private ICredentialService _cred;
        private IAudioService _audio;
        private IFileProvider _fileProvider;
        private IMobileHelper _mobileHelper;
        private DorveLor.Providers.Interfaces.ISelectedUser _patientCreds;
        private IMediaProvider _mediaProvider;

        public DigitalCabinetDetailPageModel(IShellMasterDetailContainer shell, IRepoService<SQLiteAsyncConnection> repo, IWebApiComms webApi, ICredentialService cred, IAudioService audio, IFileProvider fileProvider, IMobileHelper mobileHelper, DorveLor.Providers.Interfaces.ISelectedUser patientCreds, IMediaProvider mediaProvider)
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cred = cred;
            _audio = audio;
            _fileProvider = fileProvider;
            _mobileHelper = mobileHelper;
            _patientCreds = patientCreds;
            _mediaProvider = mediaProvider;
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Both sides of the comparison are cast to int because the two section enums differ in
            // type. In consultation context only entries for ConsultationDigitalCabinet count, and
            // otherwise only PatientSection.DigitalCabinet. The flag is true only if a matching
            // entry also carries the Edit right.
            CanEditDigitalCabinet = App.UserPermissionWithRights.Any(o => (int)o.Permission == (IsConsultationContext ? (int)CYVOVAN.Core.Models.Mobile.Enums.ConsultationSection.ConsultationDigitalCabinet : (int)CYVOVAN.Core.Models.Mobile.Enums.PatientSection.DigitalCabinet) && o.Rights.HasFlag(PermissionRights.Edit));
            // This is the same section choice as the edit check, but it requires the Delete right
            // instead.
            CanDeleteDigitalCabinet = App.UserPermissionWithRights.Any(o => (int)o.Permission == (IsConsultationContext ? (int)CYVOVAN.Core.Models.Mobile.Enums.ConsultationSection.ConsultationDigitalCabinet : (int)CYVOVAN.Core.Models.Mobile.Enums.PatientSection.DigitalCabinet) && o.Rights.HasFlag(PermissionRights.Delete));
        }

        private bool _canEditDigitalCabinet = false;
        public bool CanEditDigitalCabinet
        {
            get { return _canEditDigitalCabinet; }
            set { if (_canEditDigitalCabinet == value) return; _canEditDigitalCabinet = value; RaisePropertyChanged(); }
        }

        private bool _canDeleteDigitalCabinet = false;
        public bool CanDeleteDigitalCabinet
        {
            get { return _canDeleteDigitalCabinet; }
            set { if (_canDeleteDigitalCabinet == value) return; _canDeleteDigitalCabinet = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// This is set from the first tuple item in Init. It picks the permission section, which
        /// record SaveCommand writes, the consultation record's ReferenceId and whether the buttons
        /// obey read-only mode.
        /// </summary>
        private bool _isConsultationContext;
        public bool IsConsultationContext
        {
            get { return _isConsultationContext; }
            set { if (_isConsultationContext == value) return; _isConsultationContext = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The camera and gallery commands set this true before they open the picker. It is cleared
        /// about 500 ms after the pick finishes.
        /// </summary>
        private bool _loadingPhoto;
        public bool LoadingPhoto
        {
            get { return _loadingPhoto; }
            set
            {
                if (_loadingPhoto == value) return;
                _loadingPhoto = value;
                RaisePropertyChanged("LoadingPhoto");
            }
        }

        /// <summary>
        /// This is the record the page edits. It starts as an empty instance so
        /// CreateDigitalCabinet can fill it when no id was passed to Init.
        /// </summary>
        private DigitalCabinet _digitalCabinet = new DigitalCabinet();
        public DigitalCabinet DigitalCabinet
        {
            get { return _digitalCabinet; }
            set
            {
                if (Equals(_digitalCabinet, value)) return;
                _digitalCabinet = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This is the patient-side record that links the same document to the selected person. It
        /// is a separate empty instance unless Init loads a record in patient context and points
        /// this property at that same instance.
        /// </summary>
        private DigitalCabinet _digitalCabinetPatient = new DigitalCabinet();
        public DigitalCabinet DigitalCabinetPatient
        {
            get { return _digitalCabinetPatient; }
            set
            {
                if (Equals(_digitalCabinetPatient, value)) return;
                _digitalCabinetPatient = value;
                RaisePropertyChanged();
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // The as-cast gives null for any other init data. In that case the page keeps its
            // empty records and stays in patient context.
            var docId = initData as Tuple<bool, Guid?>;
            if (docId != null)
            {
                IsConsultationContext = docId.Item1;
                // Without an id nothing is loaded, and the empty record is used for a new
                // attachment.
                if (docId.Item2 != null)
                    Task.Factory.StartNew(async () =>
                    {
                        // This runs on a thread-pool task, so the property setters below raise
                        // PropertyChanged off the UI thread. GetWithChildrenAsync loads the record
                        // together with its related child entities.
                        var e = await _repo.Database.GetWithChildrenAsync<CYVOVAN.Core.Models.Mobile.DigitalCabinet>(docId.Item2);
                        DigitalCabinet = e;
                        // In patient context the loaded record is the patient's, so both
                        // properties refer to it; a consultation's record keeps its own patient copy.
                        if (!IsConsultationContext)
                            DigitalCabinetPatient = DigitalCabinet;
                        // In consultation context the buttons follow the consultation's read-only
                        // flag, so a read-only consultation disables them. In patient context they
                        // are always enabled.
                        IsButtonsEnabled = IsConsultationContext ? !_patientCreds.ConsultationReadOnly : true ;
                    });
            }
        }

        private bool _isButtonsEnabled = true;
        public bool IsButtonsEnabled
        {
            get => _isButtonsEnabled;
            set
            {
                if (_isButtonsEnabled == value) return;
                _isButtonsEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The command parameter is a file path, which Launcher opens in the platform's default
        /// viewer. A new Command is built on every get.
        /// </summary>
        public Command ImageTappedCommand
        {
            get
            {
                return new Command<string>(async (path) =>
                {
                    await Launcher.OpenAsync(new OpenFileRequest()
                    {
                        File = new ReadOnlyFile(path)
                    });
                });
            }
        }
        public Command AddCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The sheet returns the tapped label, or the cancel text if the user backs
                    // out. Only the three exact labels reach the switch cases, and any other
                    // result does nothing.
                    var result = await CoreMethods.DisplayActionSheet("Document Options", "cancel", null,
                        "Camera",
                        "Photo",
                        "File"
                    );
                    switch (result)
                    {
                        case "Camera":
                            // Each getter builds a new command, so Execute runs a freshly created
                            // instance every time.
                            TakePhotoCommand.Execute(null);
                            break;
                        case "Photo":
                            PickPhotoCommand.Execute(null);
                            break;
                        case "File":
                            PickFileCommand.Execute(null);
                            break;
                    }
                });
            }
        }
        public Command TakePhotoCommand
        {
            get
            {
                return new Command(async () =>
                {
                    LoadingPhoto = true;
                    // The photo gets a GUID file name and is not saved to the album. It is scaled
                    // so its longer side is at most 1920 px and compressed at quality 80.
                    var data = await _mediaProvider.TakePhoto(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        SaveMetaData = true,
                        Name = System.Guid.NewGuid().ToString(),
                        SaveToAlbum = false,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Large,
                        MaxWidthHeight = 1920,
                        CompressionQuality = 80
                    });

                    // A null result means no photo was taken. LoadingPhoto is still cleared below
                    // in that case.
                    if (data != null)
                    {
                        CreateDigitalCabinet(System.IO.Path.GetFileName(data.Path), data.Path);
                    }
                    // StartNew with an async lambda returns a Task<Task>, so this await only waits
                    // for the outer task. The command therefore ends before the 500 ms delay runs
                    // out and LoadingPhoto goes false.
                    await Task.Factory.StartNew(async ()=> {
                        await Task.Delay(500)
                        .ContinueWith((a) => {
                            LoadingPhoto = false;
                        });
                    });
                });
            }
        }
        public Command PickPhotoCommand
        {
            get
            {
                return new Command(async () =>
                {
                    LoadingPhoto = true;
                    // This uses the same Large size and quality 80 as the camera path, but sets no
                    // name or size cap.
                    var data = await _mediaProvider.PickPhoto(new Plugin.Media.Abstractions.PickMediaOptions { SaveMetaData = true, PhotoSize = Plugin.Media.Abstractions.PhotoSize.Large, CompressionQuality = 80 });
                    if (data != null)
                    {
                        CreateDigitalCabinet(System.IO.Path.GetFileName(data.Path), data.Path);
                    }
                    await Task.Factory.StartNew(async () => {
                        await Task.Delay(500)
                        .ContinueWith((a) => {
                            LoadingPhoto = false;
                        });
                    });
                });
            }
        }

        public Command PickFileCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The picker returns null when the user cancels, and the command then stops
                    // here.
                    var fileData = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();
                    if (fileData == null) { return; }
                    if (fileData != null)
                    {
                        // The picker's own FileName and FilePath are used here, with no
                        // Path.GetFileName step.
                        CreateDigitalCabinet(fileData.FileName, fileData.FilePath);
                    }
                    await Task.Factory.StartNew(async () => {
                        await Task.Delay(500)
                        .ContinueWith((a) => {
                            LoadingPhoto = false;
                        });
                    });
                });
            }
        }
        /// <summary>
        /// This is called after each successful pick, and a later pick overwrites names, dates and
        /// the file path. Existing ids are kept, so repeated picks update the same records and the
        /// same document.
        /// </summary>
        private void CreateDigitalCabinet(string fileName, string filePath)
        {
            // An existing document is reused, so picking again replaces its file path but keeps
            // its id.
            if (DigitalCabinet.DigitalCabinetDocument == null)
                DigitalCabinet.DigitalCabinetDocument = new CYVOVAN.Core.Models.Mobile.DigitalCabinetDocument() { Id = Guid.NewGuid() };//if no document attached
            // Context and ReferenceTableName are set to "Consultation" whatever the current
            // context is. Only ReferenceId below depends on IsConsultationContext.
            DigitalCabinet.Context = "Consultation";
            DigitalCabinet.DateStamp = DateTime.Now;
            DigitalCabinet.DocumentName = fileName;
            // A loaded record keeps its key, so saving updates that row instead of adding a second
            // one.
            if (DigitalCabinet.Id == Guid.Empty)
                DigitalCabinet.Id = Guid.NewGuid();
            DigitalCabinet.ReferenceTableName = "Consultation";

            // The patient-side record always points at the currently selected person.
            DigitalCabinetPatient.ReferenceId = _patientCreds.SelectedPersonId;
            DigitalCabinetPatient.Context = "Patient";
            DigitalCabinetPatient.DateStamp = DateTime.Now;
            DigitalCabinetPatient.DocumentName = fileName;
            if (DigitalCabinetPatient.Id == Guid.Empty)
                DigitalCabinetPatient.Id = Guid.NewGuid();
            DigitalCabinetPatient.ReferenceTableName = "Patient";
            
            // Both records carry the same document id, which ties them to one stored file.
            DigitalCabinetPatient.DigitalCabinetDocumentId = DigitalCabinet.DigitalCabinetDocument.Id;
            DigitalCabinetPatient.Description = DigitalCabinet.Description;

            DigitalCabinet.DigitalCabinetDocumentId = DigitalCabinet.DigitalCabinetDocument.Id;
            // For example, in consultation context this is the consultation id from the
            // selected-user provider, and otherwise it is the selected person's id.
            DigitalCabinet.ReferenceId = IsConsultationContext ? _patientCreds.ConsultationId.Value : _patientCreds.SelectedPersonId;
            DigitalCabinet.DigitalCabinetDocument.FilePath = filePath;
            DigitalCabinet.DigitalCabinetDocument.DateStamp = DateTime.Now;
            DigitalCabinet.DigitalCabinetDocument.DocumentName = fileName;

        }
        public System.Windows.Input.ICommand DeleteCommand
        {
            get
            {

                return new Xamarin.Forms.Command(async () =>
                {
                    // The repository deletes the current record, and the command passes
                    // DigitalCabinet.ServerCreated for both flag arguments. The page is not closed
                    // afterwards.
                    await _repo.Delete(DigitalCabinet, DigitalCabinet.ServerCreated, DigitalCabinet.ServerCreated);
                });
            }
        }

        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                return new Xamarin.Forms.Command(async () =>
                {
                    // The document is written first, so a record that refers to its id is stored
                    // after the document exists.
                    await _repo.InsertOrUpdate(DigitalCabinet.DigitalCabinetDocument, true);
                    // The description is copied again here because the user may have edited it
                    // after CreateDigitalCabinet copied it the first time.
                    DigitalCabinetPatient.Description = DigitalCabinet.Description;
                    // Only one record is written. In patient context, a record loaded by Init
                    // makes both properties the same instance, so the edited record is the one
                    // stored.
                    if (IsConsultationContext)
                        await _repo.InsertOrUpdate(DigitalCabinet, true);
                    else
                        await _repo.InsertOrUpdate(DigitalCabinetPatient, true);
     
                    // The sync is queued only after all local writes have finished.
                    _repo.TriggerBackgroundSync();

                    Acr.UserDialogs.UserDialogs.Instance.Toast("Saved successfully");
                    // The page closes only after the toast, so it is not reached if any of the
                    // writes above throws.
                    await CoreMethods.PopPageModel(false, true);
                });
            }
        }
    }
}
