/*
 * Backs a dynamic questionnaire form. Init works out which questionnaire group to show from one of
 * three init payload shapes, loads that group and its children from the SQLite repository, and
 * adds a unique-PIN validation when a setting asks for one. It then builds the form controls, sets
 * IsControlsLoaded and raises ControlsLoaded. Each time the view appears, PreLoad runs on a
 * background task. It returns early until IsControlsLoaded is set; otherwise it subscribes to
 * master-menu loading messages, starts LoadDetails, and raises ControlsLoaded again with AddStack
 * set the first time. Control values, visibility and validation messages are held in dictionaries
 * keyed by binding control id, which the form builder and the helpers here read and write.
 * SetupControlValues takes a snapshot of the loaded values, which DidDataChange and the Cancel and
 * Close commands build on.
 */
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
using DorveLor.Core.Pages;
using CYVOVAN.Core.Models.Mobile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using SMBLibrary;
using System.Net.Http;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.QrCode;
using Torretec.Common.Helpers;
using Torretec.Common.FormBuilder.Controls;
using Plugin.Connectivity;
using Acr.UserDialogs;
using DorveLor.Core.Controls;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using Rg.Plugins.Popup.Pages;
using Torretec.Common;
using Torretec.Common.Formbuiler.Controls;
using Torretec.Common.Standard.Exceptions;
using Repository;
using Repository.Enums;
using Repository.Models;
using Repository.Models.ViewModels;
using Xamarin.Forms.Internals;
using Device = Xamarin.Forms.Device;
using Shell = Xamarin.Forms.Shell;
using ShellNavigationSource = Xamarin.Forms.ShellNavigationSource;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        /// <summary>
        /// PreLoad, CancelCommand and CloseCommand cast this to ShellMasterDetailContainer to reach
        /// the menu page's binding context as MainMasterPageModel. Another implementation would
        /// fail those casts with InvalidCastException.
        /// </summary>
        IShellMasterDetailContainer _shell;
        /// <summary>
        /// SQLite-backed repository. It loads the questionnaire group and other answers, counts
        /// local patients for the PIN check and detects unsaved answer changes.
        /// </summary>
        IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        /// <summary>
        /// Used by the unique-PIN validation for the server check, and handed to every booking
        /// control built in Init.
        /// </summary>
        public IWebApiComms _webApi;
        /// <summary>
        /// Supplies the UserId passed to QuestionnaireGroup.GetControls when the form controls are
        /// built.
        /// </summary>
        ICredentialService _cred;
        /// <summary>
        /// Source of the selected patient id, the banners, the read-only consultation flag and the
        /// patient-app flag used when closing the page.
        /// </summary>
        ISelectedUser _patientCreds;

        /// <summary>
        /// Set to true only at the end of a successful Init. Until then PreLoad returns right away
        /// and only records delayedLoadDetails.
        /// </summary>
        public bool IsControlsLoaded { get; set; } = false;
        /// <summary>
        /// Raised twice: first from Init with default args and this as the sender, then from
        /// PreLoad after LoadDetails, with AddStack set and a null sender, but only while StackSet
        /// is still false.
        /// </summary>
        public event EventHandler<ControlsLoadedArgs> ControlsLoaded;

        public event EventHandler RefreshPage;
        /// <summary>
        /// Raised from ReverseInit with a null sender; it carries the data handed back when a page
        /// model above this one is popped.
        /// </summary>
        public event EventHandler<ReverseInitArgs> OnReverseInit;

        /// <summary>
        /// Named validations, each returning false to fail. Init adds "validateUniquePIN" here when
        /// the questionnaire asks for it.
        /// </summary>
        public Dictionary<string, Func<object, Task<bool>>> CustomValidations { get; set; } = new Dictionary<string, Func<object, Task<bool>>>();
        public Dictionary<string, Func<object, bool>> CustomOnPropertyChangedValidations { get; set; } = new Dictionary<string, Func<object, bool>>();

        /// <summary>
        /// Named actions. InitializeContextFunctions runs at the start of Init; the SOS button
        /// looks up "EmergencyButton" and "CompleteConsultationBackground" here and calls each one
        /// only if it is present.
        /// </summary>
        public Dictionary<string, Func<object, Task<bool>>> ContextFunctions { get; set; } = new Dictionary<string, Func<object, Task<bool>>>();

        Guid? _currentModalControlId = null;

        /// <summary>
        /// Raises PropertyChanged only when the id actually changes, so setting the same id, or
        /// null twice, sends no notification.
        /// </summary>
        public Guid? CurrentModalControlId
        {
            get { return _currentModalControlId; }
            set
            {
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
                if (Equals(_missingCompulsoryFields, value)) return;
                _missingCompulsoryFields = value;
                RaisePropertyChanged(nameof(MissingCompulsoryFields));
            }
        }

        /// <summary>
        /// Flat list returned by QuestionnaireGroup.GetControls in Init. The list overload of
        /// SetDatePickerMinValue searches it by ControlId.
        /// </summary>
        public List<TorretecControl> TorretecControls = new List<TorretecControl>();
        /// <summary>
        /// Filled in by whichever of the three init payload shapes Init receives. If none matches
        /// it stays Guid.Empty, and the group load in Init uses that value.
        /// </summary>
        public Guid QuestionnaireGroupId;
        /// <summary>
        /// ConsultationId, PartyId and ConsultationBatchId are filled in only when Init receives an
        /// existing QuestionnaireGroupAnswer. OnResetForm filters other answers by ConsultationId.
        /// </summary>
        public Guid? ConsultationId;
        public Guid? PartyId;
        public Guid? QuestionnaireGroupAnswerId;
        public Guid? ConsultationBatchId;
        /// <summary>
        /// Filled in only from a Tuple&lt;Guid, double?, bool&gt; init payload, and may itself be
        /// null.
        /// </summary>
        public double? QuestionnaireGroupAnswerInstance;
        public bool IsPatientQuestionnaire { get; set; } = false;
        public bool IsNonLinkedQuestionnaire { get; set; } = false;

        /// <summary>
        /// Current value of each control, keyed by binding control id. The indexer on this class
        /// reads it, and SetupControlValues attaches the change handler to it.
        /// </summary>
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

        /// <summary>
        /// Snapshot taken in SetupControlValues. MultiInstanceModel collections are copied into new
        /// collections, so later adds and removes on the live value leave the snapshot unchanged,
        /// although the items themselves are shared.
        /// </summary>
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

        /// <summary>
        /// Maps a source control id (the moreThanField) to the ids of the controls whose minimum
        /// date depends on it. Entries are added through AddLinkedPropertyItemSetting.
        /// </summary>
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
        /// <summary>
        /// Binding ids of controls changed since the last SetupControlValues, which resets the
        /// list. DidDataChange treats an empty list as no change for forms not opened from an
        /// existing answer.
        /// </summary>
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

        /// <summary>
        /// Values keyed by control id string. SetDatePickerMinValue looks up the source date with
        /// Guid.ToString(), which gives lowercase hyphenated text, so the keys must be in that
        /// form.
        /// </summary>
        ObservableDictionary<string, object> AllFormValues = new ObservableDictionary<string, object>();

        /// <summary>
        /// Starts as null and has no initialiser here, so it must be assigned before HidePopups or
        /// CalcVisibilityForGroups index into it.
        /// </summary>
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

        /// <summary>
        /// Also starts as null; it holds the validation message for each binding control id.
        /// </summary>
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

        /// <summary>
        /// Provides the control definitions (Controls), the view built for each binding id
        /// (ViewControls), and the CalcVisibility and CalcSetValue helpers used by
        /// CalcVisibilityForGroups.
        /// </summary>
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

        /// <summary>
        /// True only when Init received an existing QuestionnaireGroupAnswer. In that case
        /// DidDataChange always reports changes.
        /// </summary>
        bool IsQuestionnaireGroupAnswer = false;

        /// <summary>
        /// Starts as true, and the RefreshPatient message sets it back to true when it concerns the
        /// patient currently selected.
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

        /// <summary>
        /// Once set to true after the first LoadDetails, later PreLoad runs no longer raise the
        /// AddStack notification.
        /// </summary>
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

        /// <summary>
        /// SetBanners replaces this whole collection on the main thread instead of changing its
        /// items.
        /// </summary>
        public ObservableCollection<Banner> Banners { get; set; } = new ObservableCollection<Banner>();

        ISyncDataProvider<SyncAction> _sync;

        /// <summary>
        /// Only stores the injected services. Loading starts later, in Init and ViewIsAppearing.
        /// </summary>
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

        /// <summary>
        /// Copies the menu page model's Loading state in PreLoad. It is also set by the
        /// MasterLoading message and by CloseCommand before navigating.
        /// </summary>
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


        /// <summary>
        /// Set to "Fetching Data..." when the master menu stops loading while this page's data is
        /// still loading.
        /// </summary>
        string _loadingText = null;
        public string LoadingText
        {
            get
            {
                return _loadingText;
            }
            set
            {
                if (string.Equals(_loadingText, value, StringComparison.Ordinal)) return;
                _loadingText = value;
                RaisePropertyChanged(nameof(LoadingText));
            }
        }

        /// <summary>
        /// Set to true by PreLoad and again when the view disappears. The MasterLoading message
        /// handler reads it to choose between updating the text and updating MasterLoading.
        /// </summary>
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
        /// <summary>
        /// Set to true when PreLoad was called before the controls had finished loading, to record
        /// that a load was asked for early.
        /// </summary>
        public bool delayedLoadDetails = false;
        /// <summary>
        /// Makes sure only one banner-update handler is attached to _patientCreds per page model.
        /// </summary>
        bool _bannersSubscribed = false;

        string _PageTitle;
        bool _isLoading;
        bool _isButtonsEnabled;
        ICommand _newItem;
        ICommand _cancelItem;
        ICommand _closeCommand;
        int count = 0;
        List<Guid> _spAppReviewItemPropertyItemIds;
        int? _spAppReviewHours;
        QuestionnaireGroup _questionnaireGroup;
        object _currentItem;

        /// <summary>
        /// For every ModalRepeater control, hides it and clears its value. Only ids already present
        /// in each dictionary are touched, and nothing happens while FormBuilder or its Controls is
        /// null.
        /// </summary>
        void HidePopups()
        {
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
        /// PreLoad runs on a thread-pool task, so the appearing callback returns without waiting
        /// for it.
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
        /// Dropping the subscription stops a hidden page from reacting to master loading changes.
        /// Setting DataLoading to true means a "loading finished" message after the next PreLoad
        /// shows the fetching text.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            MessagingCenter.Instance.Unsubscribe<string, bool>("MasterLoading", "Loading");
            DataLoading = true;
        }

        public async Task PreLoad()
        {

            if (!IsControlsLoaded) //prevent from continuing until the form is fully loaded. can happen if slow device
            {
                // Only records the request; no data is loaded on this call.
                delayedLoadDetails = true;
                return;
            }

            // Starts from the menu's current loading state, because the message subscription below
            // only reports later changes.
            MasterLoading = ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).Loading;

            // Worked example: if i is false and DataLoading is true, LoadingText becomes "Fetching
            // Data..." and MasterLoading keeps its value; if i is true, MasterLoading becomes
            // true. The subscription is made on every PreLoad and removed in ViewIsDisappearing.
            MessagingCenter.Instance.Subscribe<string, bool>("MasterLoading", "Loading", (o, i) =>
            {
                if (!i && DataLoading) LoadingText = "Fetching Data...";
                else MasterLoading = i;
            });

            // The banner handler is added once, on the first PreLoad that gets past the guard.
            if (!_bannersSubscribed)
            {
                _bannersSubscribed = true;
                _patientCreds.OnBannersUpdated += (e, o) => SetBanners();
            }

            // Both flags go up before the background load starts. The message handler above relies
            // on DataLoading being true.
            DataLoading = true;
            MasterLoading = true;

            // StartNew with an async lambda returns a Task<Task> that nobody awaits, so PreLoad
            // finishes before LoadDetails does.
            Task.Factory.StartNew(async () =>
            {
                await LoadDetails();

                // Only the first completed load raises AddStack, because StackSet stays true after
                // that.
                if (!StackSet)
                {
                    StackSet = true;
                    ControlsLoaded?.Invoke(null, new ControlsLoadedArgs() { AddStack = true });
                }
            });

        }

        /// <summary>
        /// The full lookup list for each binding id, kept from before any filtering. Every
        /// OnResetForm call filters this complete list, not a list already filtered.
        /// </summary>
        public Dictionary<string, List<ControlLookup>> OriginalLookups { get; set; } = new Dictionary<string, List<ControlLookup>>();

        #region Public Properties

        /// <summary>
        /// For property items with a "singleInstanceForValue" setting, removes from the picker or
        /// radio group any option already used by another answer to the same group in the same
        /// consultation.
        /// </summary>
        private async Task OnResetForm()
        {
            // Nothing to do until Init has loaded the group.
            if (QuestionnaireGroup == null) return;

            if (QuestionnaireGroup.QuestionnaireItems.Any(o => o.QuestionnaireItemPropertyItems.Any(i => i.QuestionnaireItemPropertyItemSettings.Any(q => q.Name == "singleInstanceForValue"))))
            {

                // One id for each matching setting, so a property item with two such settings
                // appears twice and is processed twice.
                var singleInstanceForValuePropertyItems = QuestionnaireGroup.QuestionnaireItems.SelectMany(grp => grp.QuestionnaireItemPropertyItems, (grp, propertyItem) => new { grp, propertyItem }).SelectMany(a => a.propertyItem.QuestionnaireItemPropertyItemSettings.Where(o => o.Name == "singleInstanceForValue"), (a, setting) => a.propertyItem.Id).ToList();
                // Ids of property items with a "customBELVERELPostfixDate" setting; their "Day"
                // options get a date appended further down.
                var customBELVERELPostfixDates = QuestionnaireGroup.QuestionnaireItems.SelectMany(grp => grp.QuestionnaireItemPropertyItems, (grp, propertyItem) => new { grp, propertyItem }).SelectMany(a => a.propertyItem.QuestionnaireItemPropertyItemSettings.Where(o => o.Name == "customBELVERELPostfixDate"), (a, setting) => a.propertyItem.Id).ToList();


                //Get all the questionnaire group answers....
                var consultationnGroupAnswers = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(o => o.ConsultationId == ConsultationId && o.QuestionnaireGroupId == QuestionnaireGroupId && o.Id != ((QuestionnaireGroupAnswer)CurrentItem).Id, recursive: true);

                // The current answer is left out of consultationnGroupAnswers, so the option it
                // already uses stays selectable.
                foreach (var singleInstanceForValuePropertyItem in singleInstanceForValuePropertyItems)
                {
                    // Each used answer becomes its first non-null typed value as a string, for
                    // example GuidValue as lowercase hyphenated text or IntegerValue 3 as "3".
                    // These strings are matched exactly against the lookup Ids below.
                    var answersUsed = consultationnGroupAnswers.SelectMany(o => o.QuestionnaireItemPropertyItemAnswers.Where(q => q.QuestionnaireItemPropertyItemId == singleInstanceForValuePropertyItem)).Select(item => item.GuidValue?.ToString() ?? item.IntegerValue?.ToString() ?? item.FloatValue?.ToString() ?? item.BitValue?.ToString() ?? item.DateValue?.ToString() ?? item.StringValue).Distinct().ToList();

                    // Property items with no control on this form are skipped.
                    var formControl = FormBuilder.Controls.FirstOrDefault(o => o.ControlId == singleInstanceForValuePropertyItem);
                    if (formControl != null)
                    {
                        if (formControl.ControlLookups != null)
                        {
                            var viewControl = FormBuilder.ViewControls[formControl.BindingControlId];

                            //Save the original lookups...
                            if (!OriginalLookups.ContainsKey(formControl.BindingControlId))
                                OriginalLookups.Add(formControl.BindingControlId, new List<ControlLookup>(formControl.ControlLookups.Select(o => new ControlLookup(o.Id, o.DisplayText, o.DetailText, o.Checked)).ToList()));

                            // The lookups are rebuilt from the saved originals as new
                            // ControlLookup copies. The DisplayText changes below therefore never
                            // alter OriginalLookups, and the date suffix is not added twice on a
                            // later reset.
                            if (viewControl is Torretec.Common.Formbuiler.Controls.DynamicBindablePicker pick)
                            {
                                formControl.ControlLookups = new List<ControlLookup>(OriginalLookups[formControl.BindingControlId].Where(o => !answersUsed.Contains(o.Id)).Select(o => new ControlLookup(o.Id, o.DisplayText, o.DetailText, o.Checked)).ToList());

                                if (customBELVERELPostfixDates.Any(o => o == singleInstanceForValuePropertyItem))
                                {
                                    // The enrol date for the selected patient. If it is null, the
                                    // options keep their plain text.
                                    var enrollDate = await QuestionnaireGroupAnswer.GetBELVERELEnrollDate(_repo, _patientCreds.SelectedPatientId);

                                    if (enrollDate != null)
                                    {
                                        //Check if it is a timebased menu
                                        foreach (var lookup in formControl.ControlLookups)
                                        {
                                            // Worked example: "Day 7" gives sDay "7", iDay 7, and
                                            // the text becomes "Day 7 - " plus the enrol date plus
                                            // seven days in "ddd dd MMM yyyy" format. If the
                                            // number does not parse, iDay is 0 and the enrol date
                                            // itself is shown.
                                            if (lookup.DisplayText.Contains("Day"))
                                            {
                                                var sDay = lookup.DisplayText.Replace("Day", "").Trim();
                                                int.TryParse(sDay, out int iDay);

                                                lookup.DisplayText = lookup.DisplayText + " - " + enrollDate.Value.AddDays(iDay).ToString("ddd dd MMM yyyy");
                                            }
                                        }
                                    }
                                }

                                // ItemsSource is a view property, so it is set on the main thread.
                                // ToList gives a new list instance for the picker.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (pick._picker != null)
                                        pick._picker.ItemsSource = formControl.ControlLookups.ToList();
                                });
                            }
                            else if (viewControl is Torretec.Common.Formbuiler.Controls.DynamicRadioGroup g)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (g._picker != null)
                                        g._picker.ItemsSource = formControl.ControlLookups.ToList();
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the single-control overload to each id one after another. Ids missing from
        /// TorretecControls are skipped.
        /// </summary>
        public async Task SetDatePickerMinValue(List<Guid> c)
        {
            foreach (var s in c)
            {
                var control = TorretecControls.Where(a => a.ControlId == s).FirstOrDefault();

                if (control != null)
                    await SetDatePickerMinValue(control);
            }
        }

        /// <summary>
        /// If the "moreThanField" setting parses as a Guid, this links the two controls and uses
        /// the source control's date as the minimum. Worked example: the source is 10 Mar; a
        /// current value of 9 Mar 15:00 is cleared, while 10 Mar 08:00 is kept because only the
        /// date parts are compared.
        /// </summary>
        public async Task SetDatePickerMinValue(TorretecControl c)
        {
            if (Guid.TryParse(c.CustomSettings["moreThanField"], out Guid moreThanField))
            {
                // Records the link even when the source has no date yet.
                AddLinkedPropertyItemSetting(moreThanField, c.ControlId);
                var formValue = AllFormValues[moreThanField.ToString()];

                // If the source value is not a DateTime, for example null, the current value and
                // the picker's minimum are left as they are.
                if(formValue is DateTime)
                {
                    //We have a start date...
                    DateTime frmValue = (DateTime)formValue;
                    var currentValue = ControlValues[c.BindingControlId];
                    DateTime dtValue;

                    if(currentValue != null)
                    {
                        if (currentValue is DateTime)
                        {
                            dtValue = (DateTime)currentValue;
                            if (dtValue.Date < frmValue.Date)
                            {
                                //clear the value...
                                ControlValues[c.BindingControlId] = null;
                                AllFormValues[c.BindingControlId] = null;
                            }
                        }
                    }

                    // Only a view that is a DynamicDatePicker receives the new minimum; binding
                    // ids with no view are skipped.
                    if (FormBuilder.ViewControls.ContainsKey(c.BindingControlId))
                    {
                        //We have a datepicker...
                        var viewControl = FormBuilder.ViewControls[c.BindingControlId];

                        if (viewControl is Torretec.Common.Formbuiler.Controls.DynamicDatePicker dp)
                            dp.ChangeMinDateValue(frmValue);
                    }
                }
            }
        }

        /// <summary>
        /// Adds value to the list for key without duplicates, replaces a null list with a new one,
        /// and creates a one-item list for a new key. The dictionary is changed in place, so no
        /// PropertyChanged is raised for LinkedPropertyItemSetting.
        /// </summary>
        public void AddLinkedPropertyItemSetting(Guid key, Guid value)
        {
            if(LinkedPropertyItemSetting.ContainsKey(key))
            {
                var l = LinkedPropertyItemSetting[key];

                if (l == null)
                    l = new List<Guid>();

                if (!l.Contains(value))
                    l.Add(value);

                LinkedPropertyItemSetting[key] = l;
            } else
            {
                LinkedPropertyItemSetting[key] = new List<Guid>() { value };
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a different list reference is assigned.
        /// </summary>
        public List<Guid> SpAppReviewItemPropertyItemIds
        {
            get { return _spAppReviewItemPropertyItemIds; }
            set
            {
                if (Equals(SpAppReviewItemPropertyItemIds, value)) return;

                _spAppReviewItemPropertyItemIds = value;
                RaisePropertyChanged(nameof(SpAppReviewItemPropertyItemIds));
            }
        }

        public int? SpAppReviewHours
        {
            get { return _spAppReviewHours; }
            set
            {
                if (Equals(SpAppReviewHours, value)) return;

                _spAppReviewHours = value;
                RaisePropertyChanged(nameof(SpAppReviewHours));
            }
        }

        /// <summary>
        /// Loaded with all its children in Init. OnResetForm does nothing while this is null.
        /// </summary>
        public QuestionnaireGroup QuestionnaireGroup
        {
            get { return _questionnaireGroup; }
            set
            {
                if (Equals(_questionnaireGroup, value)) return;

                _questionnaireGroup = value;
                RaisePropertyChanged(nameof(QuestionnaireGroup));
            }
        }
        #endregion
        #region Methods

        #endregion
        #region Base Properties
        /// <summary>
        /// Init sets this from the questionnaire group's Name.
        /// </summary>
        public string PageTitle
        {
            get
            {
                return _PageTitle;
            }
            set
            {
                if (string.Equals(_PageTitle, value, System.StringComparison.Ordinal))
                    return;
                _PageTitle = value;
                RaisePropertyChanged("PageTitle");
            }
        }

        /// <summary>
        /// Holds the QuestionnaireGroupAnswer passed to Init. CancelCommand and OnResetForm cast it
        /// back to that type.
        /// </summary>
        public object CurrentItem
        {
            get => _currentItem;
            set
            {
                if (Equals(_currentItem, value)) return;

                _currentItem = value;
                RaisePropertyChanged(nameof(CurrentItem));
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if (_isLoading == value)
                    return;
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Also notifies AddNewItemCommand and calls RaiseButtonStateChanged, so controls bound to
        /// those commands can re-query whether they are enabled.
        /// </summary>
        public bool IsButtonsEnabled
        {
            get
            {
                return _isButtonsEnabled;
            }
            set
            {
                if (_isButtonsEnabled == value)
                    return;
                _isButtonsEnabled = value;
                RaisePropertyChanged("AddNewItemCommand");
                RaisePropertyChanged("IsButtonsEnabled");
                RaiseButtonStateChanged();
            }
        }
        #endregion
        #region Visibility Bindings

        /// <summary>
        /// afterSave decides which dependents are evaluated: false takes every type except
        /// PatientKnowledgeBase, and true takes only PatientKnowledgeBase. Top-level dependents
        /// come from the controls argument, but inner-control dependents always come from
        /// FormBuilder.Controls.
        /// </summary>
        private void CalcVisibilityForGroups(List<TorretecControl> controls, bool afterSave = false)
        {
            // set the dependent group visibilities from dependencies
            List<(string BindingControlId, string Text, List<ControlVisibilityDependent> Dependents)> dependentControls = controls.Where(o => o.ControlVisibilityDependents != null)
                .Select(q => (q.BindingControlId, q.Text, q.ControlVisibilityDependents
                    .Where(o => (o.DependantType == DependantType.PatientKnowledgeBase && afterSave == true) ||
                                (afterSave == false && o.DependantType != DependantType.PatientKnowledgeBase)).ToList())).ToList();

            // add groups with inner controls to dependent controls
            dependentControls.AddRange(FormBuilder.Controls.Where(o => o.InnerControls != null && o.InnerControls.Any(i => i.ControlVisibilityDependents != null)).SelectMany(o => o.InnerControls.Where(i => i.ControlVisibilityDependents != null))
                .Select(q => (q.BindingControlId, q.Text, q.ControlVisibilityDependents
                    .Where(o => (o.DependantType == DependantType.PatientKnowledgeBase && afterSave == true) ||
                                (afterSave == false && o.DependantType != DependantType.PatientKnowledgeBase)).ToList())).ToList());

            // Grouping by binding id merges every entry for the same control, so all its
            // dependents are judged together.
            foreach (var dependentControl in dependentControls.Distinct().ToList().GroupBy(o => o.BindingControlId).Select(o => (BindingControlId: o.Key, Combined: o.ToList())).ToList())
            {
                var groupedByDependentGroup = dependentControl.Combined.SelectMany(q => q.Dependents).GroupBy(o => new { o.DependentGroup })
                    .Select(o => new { dependentControl.BindingControlId, o.Key.DependentGroup, Requirements = o.ToList() });
                bool newIsVisible = false;
                var visibilityList = new List<bool>();
                var setValueList = new List<Tuple<string, int, string, bool>>();
                foreach (var dependents in groupedByDependentGroup.Where(o => o.Requirements.Count > 0))
                {
                    // Each outer group already shares one DependentGroup, so this inner grouping
                    // yields one entry for each group.
                    foreach (var item in dependents.Requirements.GroupBy(o => o.DependentGroup).Select(o => new { Key = o.Key, Requirements = o.ToList() }).ToList())
                    {
                        // Only dependents flagged IsVisibilityCheck that do not set a value are
                        // counted, and CalcVisibility gives one bool for each dependent group.
                        var visCheck = item.Requirements.Where(o => o.SetValue == false && o.IsVisibilityCheck == true).ToList();
                        if (visCheck.Count > 0) visibilityList.Add(FormBuilder.CalcVisibility(visCheck));

                        // PatientKnowledgeBase dependents are treated as value setters even when
                        // SetValue is false.
                        var setValList = item.Requirements.Where(o => o.SetValue == true || o.DependantType == DependantType.PatientKnowledgeBase).ToList();
                        if (setValList.Count > 0) setValueList.AddRange(FormBuilder.CalcSetValue(setValList, dependentControl.BindingControlId, afterSave));
                    }
                }

                //iterate the booleans calculating the visibility and assigning them to the control views
                if (visibilityList.Any(o => o == true)) newIsVisible = true;

                // Groups are combined with OR: if group A is false and group B is true, the
                // control is visible. With no visibility checks, the visibility is left unchanged.
                // The value is written only when it differs, which avoids needless notifications.
                if (visibilityList.Count > 0)
                {
                    if (ControlVisibility[dependentControl.BindingControlId] != newIsVisible)
                        ControlVisibility[dependentControl.BindingControlId] = newIsVisible;

                    FormBuilder.HideGroupsIfAllControlsHidden();
                }

                // Tuples are (control id, group number, value, flag). Worked example: for control
                // x, group 1 has ("5", true) and (null, true), so it keeps "5"; group 2 has ("6",
                // true) and ("6", false), so it is dropped because not every flag is true. The
                // first non-null value left for each control wins, so x becomes "5".
                if (setValueList.Count > 0)
                {
                    // This is one-to-many, that means findings multiple results on the same control i.e. (title, groupnum) => value, bool. 
                    // The bool was used to determine that all values are identical per control, group and value were matching.  
                    var newValues = setValueList.GroupBy(o => new { o.Item1, o.Item2 })
                        .Select(o => new { o.Key, Val = o.FirstOrDefault(q => q.Item3 != null)?.Item3, AllSame = o.All(q => q.Item4) })
                        .Where(o => o.AllSame == true)
                        .GroupBy(o => o.Key.Item1)
                        .Select(o => new { o.Key, Val = o.FirstOrDefault(q => q.Val != null)?.Val });

                    // A null value is also written, which clears the control. Each write raises
                    // ControlValues' change notification.
                    foreach (var newDependentValue in newValues)
                    {
                        ControlValues[newDependentValue.Key] = newDependentValue.Val;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns false only when the form was not opened from an existing answer and no control
        /// is dirty. For example, a new form with no edits gives false, while an opened answer
        /// always gives true.
        /// </summary>
        public bool DidDataChange()
        {
            bool changes = true;

            bool locDirtyControlCheck = DirtyControls.Count == 0;
            // if we didn't load  from a group - then we need to check false
            // and if there is no dirty control then we are exiting without checking values, 
            if (!(IsQuestionnaireGroupAnswer == true) && locDirtyControlCheck == true)
            {
                changes = false;
            }
            return changes;
        }

        // Add an event handler to detect future changes and setup an list one the data when it loads initally. 
        public void SetupControlValues()
        {
            // Replacing both collections resets change tracking to the values just loaded.
            InitialControlValues = new Dictionary<string, object>();
            DirtyControls = new List<string>();
            foreach (var controlId in ControlValues)
            {
                ObservableCollection<MultiInstanceModel> tempCollectionValues = default;
                // Multi-instance values are copied into a new collection; any other value is
                // stored by reference.
                if (controlId.Value != null && (tempCollectionValues = controlId.Value as ObservableCollection<MultiInstanceModel>) != null)
                    InitialControlValues.Add(controlId.Key, new ObservableCollection<MultiInstanceModel>(tempCollectionValues.ToList()));
                else
                    InitialControlValues.Add(controlId.Key, controlId.Value);
            }
            

            // Removing the handler first stops it from being attached twice when this method is
            // called again. Setting IsButtonsEnabled in between happens while no handler is
            // attached.
            ControlValues.PropertyChanged -= this.ControlValues_PropertyChanged;

            IsButtonsEnabled = DidDataChange();

            ControlValues.PropertyChanged += this.ControlValues_PropertyChanged;
        }

        #region commands
        /// <summary>
        /// MapValues runs first so the answer entities hold the current control values before
        /// AnyNewChanges compares them. The loop stops at the first changed answer. Confirmation is
        /// asked only when something changed, and both "no changes" and "Yes" lead to the patient
        /// view.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelItem == null)
                {
                    _cancelItem = new Command(async () =>
                    {
                        await MapValues(true, true);

                        bool dirty = false;
                        // This cast requires CurrentItem to be a QuestionnaireGroupAnswer, that
                        // is, the page was opened from an existing answer.
                        foreach (var item in ((QuestionnaireGroupAnswer)CurrentItem).QuestionnaireItemPropertyItemAnswers)
                        {
                            if (await _repo.AnyNewChanges(item, true))
                            {
                                dirty = true;
                                break;
                            }
                        }

                        bool success = true;

                        // Confirm cancellation with the user if there are changes
                        if (dirty)
                            success = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                            {
                                Title = "Unsaved changes",
                                Message = "Are you sure you want to cancel? Any unsaved changes will be lost.",
                                CancelText = "No",
                                OkText = "Yes"
                            });

                        if (success)
                        {
                            ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).PatientCommand.Execute(null);
                        }
                    }, () =>
                    {
                        return true;
                    });
                }
                return _cancelItem;
            }
        }

        /// <summary>
        /// With a modal on the stack, the modal is popped on the main thread. Otherwise the page
        /// goes home when no patient is selected (null or Guid.Empty) or in the patient app, and to
        /// the patient view in every other case.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new Command(async () =>
                    {
                        if (CurrentPage.Navigation.ModalStack.Any())
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await CoreMethods.PopPageModel(null, true, true);
                            });
                        }
                        else
                        {
                            MasterLoading = true;

                            if (_patientCreds.SelectedPatientId == null || _patientCreds.SelectedPatientId == Guid.Empty || _patientCreds.IsPatientApp == true)
                                ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).HomeCommand.Execute(null);
                            else
                                ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).PatientCommand.Execute(null);
                        }
                    }, () =>
                    {
                        return true;
                    });
                }
                return _closeCommand;
            }
        }
        #endregion

        /// <summary>
        /// Passes the data returned by a popped page model to OnReverseInit subscribers.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            OnReverseInit?.Invoke(null, new ReverseInitArgs() { ReturnedData = returnedData });
        }
        /// <summary>
        /// Gets the banners for the current patient and, when the consultation is read-only, adds
        /// one more banner with its colour converted from the app's "PrimaryBlue" resource.
        /// </summary>
        private async Task SetBanners()
        {
            var banners = await _patientCreds.GetBanners(_repo);

            if (this._patientCreds.ConsultationReadOnly)
            {
                banners.Add(new Banner()
                {
                    Text = "Form is readonly",
                    Icon = "\uF05A",
                    Color = (System.Drawing.Color)((Color)Application.Current.Resources["PrimaryBlue"]),
                });
            }

            Device.BeginInvokeOnMainThread(() =>
            {

                Banners = new ObservableCollection<Banner>(banners);
            });
        }

        

        public List<object> DraftActionsheetOptions { get; private set; }

        /// <summary>
        /// Read-only lookup that returns null for a missing key, so a missing key and a stored null
        /// look the same.
        /// </summary>
        public object this[string key]
        {
            get
            {
                if (!this.ControlValues.ContainsKey(key))
                    return null;

                return this.ControlValues[key];
            }
        }
        /// <summary>
        /// async void, so callers cannot await it. Failures inside are handled by
        /// ExceptionHandler.CatchAndDisplay. InitializeContextFunctions runs before the controls
        /// are built, so the SOS button's lookups can find the registered functions.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            InitializeContextFunctions();
            
            await ExceptionHandler.CatchAndDisplay(async () =>
            {
                

                var questionnaireGroupIds = new List<Guid>()
                {
                    new Guid("17BBF7DC-82E3-4693-9A31-C9BD584E5BDC"),
                };

                // The RefreshPatient message only marks a reload as pending when it concerns the
                // patient currently selected.
                MessagingCenter.Instance.Subscribe<string, Guid>("PatientSelectedMessage",
                   "RefreshPatient", async (s, patientId) =>
                   {
                       if (_patientCreds.SelectedPatientId == patientId)
                           ReloadPending = true;
                   });

                // The payload is matched with "as" casts against three shapes, and only a matching
                // one sets fields. Tuple<Guid, bool> carries the group id and the patient flag.
                var inits = initData as Tuple<Guid, bool>;
                if (inits != null)
                {
                    QuestionnaireGroupId = inits.Item1;
                    IsPatientQuestionnaire = inits.Item2;
                }

                var ogGroup = initData as QuestionnaireGroupAnswer;
                if (ogGroup != null)
                {
                    // An answer with no QuestionnaireGroupId makes .Value throw
                    // InvalidOperationException here.
                    this.QuestionnaireGroupId = ogGroup.QuestionnaireGroupId.Value;
                    this.ConsultationId = ogGroup.ConsultationId;
                    this.PartyId = ogGroup.PartyId;
                    this.CurrentItem = ogGroup;
                    this.IsQuestionnaireGroupAnswer = true;
                    this.ConsultationBatchId = ogGroup.ConsultationBatchId;
                }

                var initsInstance = initData as Tuple<Guid, double?, bool>;
                if (initsInstance != null)
                {
                    QuestionnaireGroupId = initsInstance.Item1;
                    QuestionnaireGroupAnswerInstance = initsInstance.Item2;
                    IsPatientQuestionnaire = initsInstance.Item3;
                }

                // Loaded with all its children (recursive), because the setting searches below
                // need items, property items and their settings.
                QuestionnaireGroup = await _repo.Database.GetWithChildrenAsync<QuestionnaireGroup>(QuestionnaireGroupId, true);

                // Only the first property item with a "validateUniquePIN" setting is used. Its id
                // is the ControlValues key, and the setting's Value is the alert text.
                var validateUniquePIN = QuestionnaireGroup.QuestionnaireItems.SelectMany(grp => grp.QuestionnaireItemPropertyItems, (grp, propertyItem) => new { grp, propertyItem }).SelectMany(a => a.propertyItem.QuestionnaireItemPropertyItemSettings.Where(o => o.Name == "validateUniquePIN"), (a, setting) => new { qipi = a.propertyItem.Id, setting.Value }).FirstOrDefault();


                    if (validateUniquePIN != null)
                    {
                        // Dictionary.Add throws if "validateUniquePIN" is already present. An
                        // empty or missing PIN passes. A trimmed, lowercased PIN fails if any
                        // local patient matches or the server reports it as not unique; an
                        // unsuccessful server call does not fail the check.
                        CustomValidations.Add("validateUniquePIN",new Func<object, Task<bool>>(async (o) =>
                        {
                            if (ControlValues.ContainsKey(validateUniquePIN.qipi.ToString()) && ControlValues[validateUniquePIN.qipi.ToString()] != null && ControlValues[validateUniquePIN.qipi.ToString()].ToString() != "")
                            {
                                var identifier = ControlValues[validateUniquePIN.qipi.ToString()]?.ToString().ToLower().Trim();
                                // PublicIdentifier is lowercased in the query, so the local match
                                // ignores case.
                                int countResult = await _repo.Database.Table<Patient>().Where(p => p.PublicIdentifier != null && p.PublicIdentifier.ToLower() == identifier).CountAsync();

                                if (countResult > 0)
                                {
                                    UserDialogs.Instance.Alert(validateUniquePIN.Value, "Validation Error");

                                    return false;
                                }

                                // The selected project id is sent under the "project" key with the
                                // identifier lookup.
                                var pinValidateRes = await _webApi.GetAsync<PatienPINValidateResult>($"api/patient/validateUniqueIdentifier/{identifier}", "", false, false, new Dictionary<string, string>() { { "project", App.SelectedProjectId.ToString() } }, null);
                                if (pinValidateRes.Success)
                                {
                                    if (!pinValidateRes.Data.PINUnique)
                                    {
                                        UserDialogs.Instance.Alert(validateUniquePIN.Value, "Validation Error");

                                        return false;
                                    }
                                }




                            }

                            return true;
                        }));
                    }
                


                // Errors are reported to App Center with the group and project ids, then rethrown
                // so CatchAndDisplay still shows them.
                try
                {
                    TorretecControls = await QuestionnaireGroup.GetControls(_repo, _cred.UserId, new List<TorretecControl>(), App.SelectedProjectId, FormBuilder, _patientCreds, App.UserPermissionWithRights);


                    // Each AppointmentSearch control gets a DynamicBookingControl wired to this
                    // page model and its services, and its value type is set to
                    // PrescriptionRequest.
                    if (this.TorretecControls.Any(o => o.ControlType == TorretecControlType.AppointmentSearch))
                    {
                        foreach (var booking in this.TorretecControls.Where(o => o.ControlType == TorretecControlType.AppointmentSearch))
                        {
                            booking.CustomControl = new DynamicBookingControl(booking, this, this._patientCreds, this._repo, this._webApi);
                            booking.ValueType = TorretecValueType.PrescriptionRequest;
                        }
                    }

                    // When an emergency number is configured, every Button control gets an inner
                    // SOS button. Its command calls the two context functions if they are
                    // registered and does not await the tasks they return.
                    if (!string.IsNullOrEmpty(ProjectSpecificSettings.EmergencyNumber))
                    {
                        var emergencyControls = TorretecControls.Where(o => o.ControlType == TorretecControlType.Button);
                        foreach (var control in emergencyControls)
                        {
                            control.InnerControls.Add(
                                new TorretecControl()
                                {

                                    CustomControl = new SOSButton() { ImgSource = "emergency", HeightRequest = 80, Command = new Command(() =>
                                    {
                                        if (ContextFunctions.ContainsKey("EmergencyButton"))
                                            this.ContextFunctions["EmergencyButton"](null);
                                        if (ContextFunctions.ContainsKey("CompleteConsultationBackground"))
                                            this.ContextFunctions["CompleteConsultationBackground"](null);
                                    })},
                                    ControlVisibilityDependents = new List<ControlVisibilityDependent>()

                                }
                                );
                        }
                    }

                    this.PageTitle = this.QuestionnaireGroup.Name;

                    // Set only after every step above has succeeded. PreLoad calls made before
                    // this point return early.
                    this.IsControlsLoaded = true;
                    ControlsLoaded?.Invoke(this, new ControlsLoadedArgs());
                }
                catch (System.Exception e)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("QuestionnaireGroupId", this.QuestionnaireGroup?.Id.ToString());
                    properties.Add("ProjectId", App.SelectedProjectId.ToString());
                    Crashes.TrackError(e,properties);
                    throw;
                }
            });
        }
    }
}
