using FreshMvvm;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.Providers;
using DorveLor.Providers.Interfaces;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Models;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        IShellMasterDetailContainer _shell;
        IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        public IWebApiComms _webApi;
        ICredentialService _cred;
        ISelectedUser _patientCreds;

        public bool IsControlsLoaded { get; set; } = false;
        public event EventHandler<ControlsLoadedArgs> ControlsLoaded;

        public event EventHandler RefreshPage;
        public event EventHandler<ReverseInitArgs> OnReverseInit;

        public Dictionary<string, Func<object, Task<bool>>> CustomValidations { get; set; } = new Dictionary<string, Func<object, Task<bool>>>();
        public Dictionary<string, Func<object, bool>> CustomOnPropertyChangedValidations { get; set; } = new Dictionary<string, Func<object, bool>>();

        public Dictionary<string, Func<object, Task<bool>>> ContextFunctions { get; set; } = new Dictionary<string, Func<object, Task<bool>>>();

        Guid? _currentModalControlId = null;

        public Guid? CurrentModalControlId
        {
            get { return _currentModalControlId; }
            set
            {
                // Reference and value equality via Equals. Setting the same id again raises no
                // change notification.
                if (Equals(_currentModalControlId, value)) return;
                _currentModalControlId = value;


                RaisePropertyChanged(nameof(CurrentModalControlId));
            }
        }


        List<TorretecControl> _missingCompulsoryFields;
        public List<TorretecControl> MissingCompulsoryFields
        {
            get
            {
                return _missingCompulsoryFields;
            }
            set
            {
                // The list setters compare by reference. Changing an item inside the same list
                // raises nothing, so a new list must be assigned to notify the view.
                if (Equals(_missingCompulsoryFields, value)) return;
                _missingCompulsoryFields = value;
                RaisePropertyChanged(nameof(MissingCompulsoryFields));
            }
        }

        public List<TorretecControl> TorretecControls = new List<TorretecControl>();
        public Guid QuestionnaireGroupId;
        public Guid? ConsultationId;
        public Guid? PartyId;
        public Guid? QuestionnaireGroupAnswerId;
        public Guid? ConsultationBatchId;
        public double? QuestionnaireGroupAnswerInstance;
        public bool IsPatientQuestionnaire { get; set; } = false;
        public bool IsNonLinkedQuestionnaire { get; set; } = false;

        private ObservableDictionary<string, object> _controlValues = new ObservableDictionary<string, object>();
        public ObservableDictionary<string, object> ControlValues
        {
            get { return _controlValues; }
            set
            {
                if (Equals(_controlValues, value)) return;
                _controlValues = value;
                RaisePropertyChanged(nameof(ControlValues));
            }
        }

        private Dictionary<string, object> _initialControlValues = new Dictionary<string, object>();
        public Dictionary<string, object> InitialControlValues
        {
            get { return _initialControlValues; }
            set
            {
                if (Equals(_initialControlValues, value)) return;
                _initialControlValues = value;
                RaisePropertyChanged(nameof(InitialControlValues));
            }
        }

        private Dictionary<Guid, List<Guid>> _linkedPropertyItemSetting = new Dictionary<Guid, List<Guid>>() { };
        public Dictionary<Guid, List<Guid>> LinkedPropertyItemSetting
        {
            get { return _linkedPropertyItemSetting; }
            set
            {
                if (Equals(_linkedPropertyItemSetting, value)) return;
                _linkedPropertyItemSetting = value;
                RaisePropertyChanged(nameof(LinkedPropertyItemSetting));
            }
        }
        private List<string> _dirtyControls = new List<string>();
        public List<string> DirtyControls
        {
            get { return _dirtyControls; }
            set
            {
                if (Equals(_dirtyControls, value)) return;
                _dirtyControls = value;
                RaisePropertyChanged(nameof(DirtyControls));
            }
        }

        ObservableDictionary<string, object> AllFormValues = new ObservableDictionary<string, object>();

        private ObservableDictionary<string, bool> _controlVisibility;
        public ObservableDictionary<string, bool> ControlVisibility
        {
            get { return _controlVisibility; }
            set
            {
                if (Equals(_controlVisibility, value)) return;
                _controlVisibility = value;
                RaisePropertyChanged(nameof(ControlVisibility));
            }
        }

        private ObservableDictionary<string, string> _controlValidationMessages;
        public ObservableDictionary<string, string> ControlValidationMessages
        {
            get { return _controlValidationMessages; }
            set
            {
                if (Equals(_controlValidationMessages, value)) return;
                _controlValidationMessages = value;
                RaisePropertyChanged(nameof(ControlValidationMessages));
            }
        }

        FormBuilder _formBuilder;
        public FormBuilder FormBuilder
        {
            get
            {
                return _formBuilder;
            }
            set
            {
                if (Equals(_formBuilder, value)) return;
                _formBuilder = value;
                RaisePropertyChanged(nameof(FormBuilder));
            }
        }

        bool IsQuestionnaireGroupAnswer = false;

        /// <summary>
        /// Starts as true, so a reload is treated as pending until something clears it.
        /// </summary>
        bool _reloadPending = true;
        public bool ReloadPending
        {
            get
            {
                return _reloadPending;
            }
            set
            {
                if (_reloadPending == value) return;
                _reloadPending = value;
                RaisePropertyChanged(nameof(ReloadPending));
            }
        }

        bool _stackSet = false;
        public bool StackSet
        {
            get
            {
                return _stackSet;
            }
            set
            {
                if (_stackSet == value) return;
                _stackSet = value;
                RaisePropertyChanged(nameof(StackSet));
            }
        }

        public ObservableCollection<Banner> Banners { get; set; } = new ObservableCollection<Banner>();

        ISyncDataProvider<SyncAction> _sync;

        public QuestionnaireBuilderPageModel(IShellMasterDetailContainer shell, IRepoService<SQLite.SQLiteAsyncConnection> repo, IWebApiComms webApi, ICredentialService cred, ISelectedUser patientCreds, ISyncDataProvider<SyncAction> sync)
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cred = cred;
            _patientCreds = patientCreds;
            _sync = sync;
        }

        bool _isReadOnly = false;
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                if (_isReadOnly == value) return;
                _isReadOnly = value;
                RaisePropertyChanged(nameof(IsReadOnly));
            }
        }

        bool _masterLoading = false;
        public bool MasterLoading
        {
            get
            {
                return _masterLoading;
            }
            set
            {
                if (_masterLoading == value) return;
                _masterLoading = value;
                RaisePropertyChanged(nameof(MasterLoading));
            }
        }


        string _loadingText = null;
        public string LoadingText
        {
            get
            {
                return _loadingText;
            }
            set
            {
                // Ordinal comparison, so text that differs only in case still counts as a change
                // and notifies.
                if (string.Equals(_loadingText, value, StringComparison.Ordinal)) return;
                _loadingText = value;
                RaisePropertyChanged(nameof(LoadingText));
            }
        }

        bool _dataLoading = false;
        public bool DataLoading
        {
            get
            {
                return _dataLoading;
            }
            set
            {
                if (_dataLoading == value) return;
                _dataLoading = value;
                RaisePropertyChanged(nameof(DataLoading));
            }
        }

        Task<Location> _currentLocationTask;
        public bool delayedLoadDetails = false;

        string _PageTitle;
        bool _isLoading;
        bool _isButtonsEnabled;
        ICommand _newItem;
        ICommand _cancelItem;
        ICommand _closeCommand;
        int count = 0;

        /// <summary>
        /// Hides every ModalRepeater control and clears its value, so no modal popup is left open.
        /// Only keys already present are touched, and no entries are added.
        /// </summary>
        void HidePopups()
        {
            // ControlVisibility has no initial value. This early return covers a missing form, but
            // if Controls holds a ModalRepeater while ControlVisibility is still null, the loop
            // throws.
            if (FormBuilder?.Controls == null) return;
            var controls = FormBuilder?.Controls?.Where(o => o.ControlType == TorretecControlType.ModalRepeater).ToList();
            if (controls == null) return;
            foreach (var control in controls)
            {
                if (ControlVisibility.ContainsKey(control.BindingControlId)) ControlVisibility[control.BindingControlId] = false;
                if (ControlValues.ContainsKey(control.BindingControlId)) ControlValues[control.BindingControlId] = null;
            }
        }

        /// <summary>
        /// Runs PreLoad on a worker thread so the page can appear without waiting; any exception
        /// thrown inside the task is not observed here.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            Task.Run(async () =>
            {
                await PreLoad();
            });
        }

        /// <summary>
        /// Drops the menu loading subscription when the page hides. DataLoading is set back to true
        /// so the next appearance starts in the loading state, and a menu "finished" message shows
        /// the fetching text instead of clearing the overlay.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            MessagingCenter.Instance.Unsubscribe<string, bool>("MasterLoading", "Loading");
            DataLoading = true;
        }

        public async Task PreLoad()
        {

            // Until the form has built its controls, PreLoad only sets delayedLoadDetails and
            // returns, so the subscription, banner hook and LoadDetails below run only once
            // IsControlsLoaded is true.
            if (!IsControlsLoaded) //prevent from continuing until the form is fully loaded. can happen if slow device
            {
                delayedLoadDetails = true;
                return;
            }

            // Takes the menu's current Loading flag before subscribing, so a load already in
            // progress shows here. This cast needs _shell to be a ShellMasterDetailContainer whose
            // menu page has a MainMasterPageModel as its binding context, or it throws.
            MasterLoading = ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).Loading;

            // When the menu reports it has finished while this page's data is still loading, the
            // overlay stays up and only its text changes. Otherwise the menu's flag is copied into
            // MasterLoading.
            MessagingCenter.Instance.Subscribe<string, bool>("MasterLoading", "Loading", (o, i) =>
            {
                if (!i && DataLoading) LoadingText = "Fetching Data...";
                else MasterLoading = i;
            });

            // A new handler is added on each PreLoad that gets past the guard and is never removed
            // here, so repeated appearances add more SetBanners calls per banner update.
            _patientCreds.OnBannersUpdated += (e, o) => SetBanners();

            // Both flags are raised before the background load starts, so the loading state is
            // showing before LoadDetails runs.
            DataLoading = true;
            MasterLoading = true;

            // StartNew with an async lambda returns a Task<Task>, and it is not awaited. PreLoad
            // therefore returns before LoadDetails finishes.
            Task.Factory.StartNew(async () =>
            {
                await LoadDetails();

                // StackSet makes ControlsLoaded fire with AddStack set only after the first
                // completed load, and later reloads skip it. The event is raised with a null
                // sender.
                if (!StackSet)
                {
                    StackSet = true;
                    ControlsLoaded?.Invoke(null, new ControlsLoadedArgs() { AddStack = true });
                }
            });

        }

        public Dictionary<string, List<ControlLookup>> OriginalLookups { get; set; } = new Dictionary<string, List<ControlLookup>>();
    }
}
