using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

using FreshMvvm;
using DorveLor.Core.Pages;
using Acr.UserDialogs;
using SQLite;
using CYVOVAN.Core.Models.Mobile;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Torretec.Common;
using Torretec.Common.Models;
using Torretec.Interfaces;
using DorveLor.Core.Navigation.Containers;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using ZXing.Net.Mobile.Forms;
using Acr.UserDialogs.Forms;
using DLToolkit.Forms.Controls;
using Telerik.Windows.Documents.Spreadsheet.Expressions.Functions;
using Torretec.Common.Sync;
using Newtonsoft.Json;
using PropertyChanged;
using Exception = System.Exception;
using System.Collections.ObjectModel;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Torretec.Common.FormBuilder.Models;
using CYVOVAN.Core.Models.Mobile;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;

using System.Threading.Tasks;
using System.Runtime.InteropServices;
using ButtonCircle.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using FFImageLoading;
using System.Collections.ObjectModel;
using Torretec.Common;
using SkiaSharp;
using CYVOVAN.Core.Models;
using System.Threading.Tasks;

using Repository;
using Torretec.Common.Sync;
using Repository.Interfaces;
using Repository.Models;
using DorveLor.Providers.Interfaces;
using DorveLor.Core.Helpers;
using DorveLor.Core.Popups;
using Microsoft.AppCenter.Crashes;
using PCLStorage;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Repository.Models.DbModels;
using Rg.Plugins.Popup.Extensions;
using Torretec.Common.Formbuiler.Controls;
using static Repository.Constants;


namespace DorveLor.Core.PageModels
{
    public partial class ProfileBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        ISyncDataProvider<SyncAction> _sync;
        IShellMasterDetailContainer _shell;
        IRepoService<SQLiteAsyncConnection> _repo;
        /// <summary>
        /// The setup the page was opened with, and the actions that load a profile into this page
        /// (used by Refresh).
        /// </summary>
        ProfileBuilderSetup _setup => PageSetup?.Item1;
        ProfileBuilderActions _profilebuilderactions => new ProfileBuilderActions(this);
        IWebApiComms _webApi;
        ICredentialService _cred;

        public event EventHandler<ControlsLoadedArgs> ControlsLoaded;
        public event EventHandler<ReverseInitArgs> OnReverseInit;
        public event EventHandler RefreshPage;

        public Guid? CurrentItemId { get; set; }
        public bool StackSet { get; set; } = false;
        public bool        AllowSavingWithoutCompulsory { get; set; } = false;
        public List<TorretecControl> MissingCompulsoryFields { get; set; }
        public Dictionary<string, Func<object, Task<bool>>> CustomValidations { get; set; } = new Dictionary<string, Func<object, Task<bool>>>();
        public Tuple<ProfileBuilderSetup, Guid?> PageSetup { get; set; }
        public List<TorretecControl> TorretecControls;
        public bool IsControlsLoaded { get; set; } = false;
        public Guid? CurrentModalControlId { get; set; }

        public ObservableDictionary<string, object>                     ControlValues                  { get; set; } = new ObservableDictionary<string, object>();
        public Guid                                                     MedicalHistoryGroupId;
        public Dictionary<string, object>                               InitialControlValues { get; set; }
        public ObservableDictionary<string, bool> ControlVisibility { get; set; }
        public ObservableDictionary<string, string> ControlValidationMessages { get; set; }
        public bool             UseMainThreadToBuildForm { get; set; } = false;
        public FormBuilder FormBuilder { get; set; }
        public bool             ReloadPending { get; set; } = true;
        public bool ReverseInitFired { get; set; } = false;


        bool IsNewItem = false;
        public bool UploadDelayComplete { get; set; } = false;


        TorretecControl contactDetails = null;
        TorretecControl emailField = null;

        ISelectedUser _selectedUser;

        public ProfileBuilderPageModel(IShellMasterDetailContainer shell
                                       ,IRepoService<SQLiteAsyncConnection> repo
                                       ,IWebApiComms                        webApi
                                       ,ICredentialService                  cred
                                       ,ISelectedUser                       selectedUser
                                       ,ISyncDataProvider<SyncAction>       sync)
        {
            _shell                     = shell;
            _repo                      = repo;
            _webApi                    = webApi;
            _cred                      = cred;
            _selectedUser              = selectedUser;
            _sync                      = sync;
            ControlValues              = new ObservableDictionary<string, object>();
        }

        public override async void ReverseInit(object returnedData)
        {
            ReverseInitFired = true;
            MasterLoading = false;

            base.ReverseInit(returnedData);
            
            // Only a ControlLookup result sets the wound location. Its string Id must parse as a
            // Guid; other returned data is just forwarded to OnReverseInit.
            var address = returnedData as ControlLookup;
            if (address != null)
            {
                ControlValues[WoundcareWound.locationControlId.ToString()] = Guid.Parse(address.Id);
            }

            // The event is raised after the lookup is applied, so handlers see the updated
            // location value.
            OnReverseInit?.Invoke(null, new ReverseInitArgs() { ReturnedData = returnedData } );
        }

        /// <summary>
        /// Close every popup-type control by hiding it and clearing its bound value. Only keys
        /// already in the dictionaries are touched. If FormBuilder is null, nothing happens.
        /// </summary>
        private void HidePopups()
        {
            var componentPopupControls = FormBuilder?.Controls.Where(o => o.ControlType == TorretecControlType.Popup)?.ToList();

            foreach (var popupControl in componentPopupControls ?? new List<TorretecControl>())
            {
                if (ControlVisibility.ContainsKey(popupControl.BindingControlId))
                    ControlVisibility[popupControl.BindingControlId] = false;

                if (ControlValues.ContainsKey(popupControl.BindingControlId))
                    ControlValues[popupControl.BindingControlId] = null;

            }

        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Coming back from a child page via ReverseInit skips the full reload. The flag is
            // cleared so the next real appearance loads again.
            if (ReverseInitFired)
            {
                ReverseInitFired = false;
                MasterLoading = false;
            }
            else
            {
                MasterLoading = true;

                base.ViewIsAppearing(sender, e);

                // Start from the menu page's current loading state, then follow later
                // "MasterLoading" messages.
                MasterLoading = ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).Loading;

                // This subscription is removed in ViewIsDisappearing. Both use the same sender
                // type and message name so they stay paired.
                MessagingCenter.Instance.Subscribe<string, bool>("MasterLoading", "Loading", (o, i) =>
                {
                    Device.BeginInvokeOnMainThread(delegate
                    {
                        MasterLoading = i;
                    });
                });


                // Details load off the UI thread so the page can appear first.
                Task.Factory.StartNew(async () =>
                {
                    Debug.WriteLine($"[{DateTime.Now.ToString()}] ProfileBuilderPageModel.LoadDetails - >");
                    await LoadDetails();
                    Debug.WriteLine($"[{DateTime.Now.ToString()}] ProfileBuilderPageModel.LoadDetails <-");

                    // StackSet makes sure ControlsLoaded asks for the stack to be added only once
                    // per page model, however often the page reappears.
                    if(!StackSet)
                    {
                        StackSet = true;
                        Debug.WriteLine($"[{DateTime.Now.ToString()}] ProfileBuilderPageModel.ControlsLoaded - >");
                        ControlsLoaded.Invoke(null, new ControlsLoadedArgs() { AddStack=true });
                        Debug.WriteLine($"[{DateTime.Now.ToString()}] ProfileBuilderPageModel.ControlsLoaded <-");
                    }
                });
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            
            MessagingCenter.Instance.Unsubscribe<string, bool>("MasterLoading", "Loading");
            // Start the next appearance in the loading state until the menu reports otherwise.
            MasterLoading = true;
        }

        private List<string> _dirtyControls = new List<string>();
        private Dictionary<string, Func<object, Task<bool>>> _contextFunctions = new Dictionary<string, Func<object, Task<bool>>>();
        private bool _setupControlActionsInit;

        private bool _isButtonsEnabled = false;
        public bool IsButtonsEnabled
        {
            get
            {
                return _isButtonsEnabled;
            }
            set
            {
                // All setters here return early on an equal value, so bindings are not notified
                // when nothing changed.
                if (_isButtonsEnabled == value)
                    return;

                _isButtonsEnabled = value;
                // Command-bound buttons re-evaluate when this changes, so the add command is
                // re-raised along with the button state.
                RaisePropertyChanged(nameof(AddNewItemCommand));
                RaiseButtonStateChanged();

                RaisePropertyChanged(nameof(IsButtonsEnabled));
            }
        }


        /// <summary>
        /// Entry point when the page is shown. It first decides whether the form is stale
        /// (wasBlank), then reloads or creates the record for the CurrentItem type. It then pushes
        /// values into the form builder and signals "Startup". async void means exceptions escape
        /// to the synchronization context, not to any caller.
        /// </summary>
        public async Task LoadDetails()
        {
            bool wasBlank = false;
            bool triggerDirty = false;
            ControlValues[FixedControlIds.SaveTriggered] = "0";
            // A patient form takes its controls from the Patient model, as the audit export does.
            if (TorretecControls.Count == 0 && _setup?.Type == typeof(Patient))
            {
                var excludedObjects = await _repo.Database.GetAllWithChildrenAsync<ExcludedObjectModel>(o => o.ParentName != null, true);
                var orgIds = (await _repo.Database.Table<Organisation>().ToListAsync()).Select(o => o.Id).ToList();
                var user = await _repo.Database.Table<Repository.Models.DBUser>().Where(o => o.Id == _cred.UserId).FirstOrDefaultAsync();
                TorretecControls = await Patient.GetControls(_repo, excludedObjects, user, orgIds, _selectedUser.IsPatientApp, App.UserPermissionWithRights);
                IsControlsLoaded = true;
                // A blank patient makes the reload below fetch the selected one or start a new one.
                if (CurrentItem == null) CurrentItem = new Patient();
                // The form is built now, on the main thread, so that its entries' bindings are not set
                // from this thread while the main thread sets them too; the values below then load into it.
                await Device.InvokeOnMainThreadAsync(() => ControlsLoaded?.Invoke(null, null));
            }
            // A woundcare form takes its controls from its own model in the same way.
            if (TorretecControls.Count == 0 && (_setup?.Type == typeof(WoundcareAssessment) || _setup?.Type == typeof(WoundcareWound) || _setup?.Type == typeof(WoundcareProgres) || _setup?.Type == typeof(WoundcareWoundProgres)))
            {
                var excludedObjects = await _repo.Database.GetAllWithChildrenAsync<ExcludedObjectModel>(o => o.ParentName != null, true);
                TorretecControls = _setup.Type == typeof(WoundcareAssessment) ? await WoundcareAssessment.GetControls(_repo, excludedObjects, App.SelectedProjectId.Value)
                    : _setup.Type == typeof(WoundcareWound) ? await WoundcareWound.GetControls(_repo, excludedObjects, App.SelectedProjectId.Value)
                    : _setup.Type == typeof(WoundcareProgres) ? await WoundcareProgres.GetControls(_repo, excludedObjects, App.SelectedProjectId.Value)
                    : await WoundcareWoundProgres.GetControls(_repo, excludedObjects, App.SelectedProjectId.Value);
                IsControlsLoaded = true;
                if (CurrentItem == null) CurrentItem = Activator.CreateInstance(_setup.Type);
                // The form is built now, without showing it, as the progress form's wound list below needs its controls;
                // on the main thread, so that its bindings are not still settling there when the values below load.
                await Device.InvokeOnMainThreadAsync(() => ControlsLoaded?.Invoke(null, null));
            }
            if (CurrentItem != null)
            {
                if (CurrentItem is Patient)
                {
                    var c = CurrentItem as Patient;
                    if (_selectedUser.SelectedPatientId != null)
                    {
                        // A patient form counts as stale when it holds an unsaved blank patient or
                        // a different patient from the one now selected.
                        if (c.Id == Guid.Empty || c.Id != (Guid)_selectedUser.SelectedPatientId)
                            wasBlank = true;
                    }
                }
                else if (CurrentItem is WoundcareAssessment)
                {
                    var c = CurrentItem as WoundcareAssessment;
                    if (_selectedUser.ConsultationId != null)
                    {
                        if (c.Id != (Guid)_selectedUser.ConsultationId)
                        {
                            // Repoint CurrentItemId at the selected consultation so the reload
                            // below fetches the right assessment.
                            CurrentItemId = _selectedUser.ConsultationId;
                            wasBlank = true;
                        }
                    }
                }
                else if (CurrentItem is WoundcareWound)
                {
                    var c = CurrentItem as WoundcareWound;
                    if (_selectedUser.WoundcareWoundId != null)
                    {
                        if (c.Id != (Guid)_selectedUser.WoundcareWoundId)
                        {
                            CurrentItemId = _selectedUser.WoundcareWoundId;
                            wasBlank = true;
                        }
                    }
                    else if (CurrentItemId != null)
                    {
                        // No wound is selected but an id is still held, so a new wound is wanted.
                        // Clearing the id makes the reload branch create one.
                        CurrentItemId = null;
                        wasBlank = true;
                    }
                }
                else if (CurrentItem is WoundcareProgres)
                {
                    var c = CurrentItem as WoundcareProgres;
                    if (_selectedUser.WoundcareProgressId != null)
                    {
                        if (c.Id != (Guid)_selectedUser.WoundcareProgressId)
                        {
                            CurrentItemId = _selectedUser.WoundcareProgressId;
                            wasBlank = true;
                        }
                    }
                    else if (CurrentItemId != null)
                    {
                        // Same rule as for wounds: no selected progress record means start a new
                        // one.
                        CurrentItemId = null;
                        wasBlank = true;
                    }
                }
            }

            // Only a pending reload or a type-specific mismatch rebuilds the form. Otherwise the
            // existing values are kept as they are.
            if (ReloadPending || wasBlank)
            {
                MasterLoading = true;
                try
                {
                    // Reset happens before the fixed ids are written, so ProjectId and IsSpApp
                    // survive the reset. The empty catch keeps a failed reset from blocking the
                    // load.
                    FormBuilder?.ResetForm();
                    ControlValues[FixedControlIds.ProjectId] = App.SelectedProjectId;
                    // The flag is inverted: the patient app writes "0", any other app writes "1".
                    ControlValues[FixedControlIds.IsSpApp] = _selectedUser.IsPatientApp ? "0" : "1";
                }
                catch
                {
                }
                // Cleared before the awaits below, so the check at the end of the method only sees
                // wasBlank.
                ReloadPending = false;

                if (CurrentItem is Patient)
                {
                    // Guid.Empty marks a request for a brand-new patient, so no lookup is
                    // attempted.
                    if (_selectedUser.SelectedPatientId == Guid.Empty)
                    {
                        CurrentItem = null;
                    }
                    else
                    {
                        CurrentItem =
                            (await _repo.Database.GetAllWithChildrenAsync<Patient>(o => o.Id == _selectedUser.SelectedPatientId)).FirstOrDefault();
                    }
                    // In the patient app, the signed-in user editing their own profile with no
                    // stored patient row gets a patient seeded from their DBUser record.
                    // triggerDirty is set because this data has not been saved yet.
                    if (CurrentItem == null && _selectedUser.IsPatientApp && _selectedUser.SelectedPatientId == _cred.UserId)
                    {
                        // currentUser is dereferenced below without a null check, so a DBUser row
                        // for _cred.UserId must exist here.
                        var currentUser = await this._repo.Database.Table<DBUser>().Where(o => o.Id == _cred.UserId).FirstOrDefaultAsync();

                        triggerDirty = true;
                        // The first lookup option of the DefaultPracticeId control is used as the
                        // default practice, but only if it parses as a Guid.
                        var defaultPracticeAnswer = TorretecControls.FirstOrDefault(o => o.PropertyName == nameof(Patient.DefaultPracticeId))?.ControlLookups?.FirstOrDefault()?.Id;
                        Guid? defaultPracticeId = null;

                        if (defaultPracticeAnswer != null && Guid.TryParse(defaultPracticeAnswer, out var parseResult)) defaultPracticeId = parseResult;
                        this.CurrentItem = new Patient
                        {
                            Id = (_selectedUser.SelectedPatientId.Value == Guid.Empty) ? Guid.NewGuid() : _selectedUser.SelectedPatientId.Value,
                            ProjectId = App.SelectedProjectId,
                            Addresses = new List<Address>(),
                            ContactDetails = new List<ContactDetail>(),
                            NextOfKins = new List<NextOfKin>(),
                            MedicalAids = new List<PatientMedicalAid>(),
                            PatientAddress = new Address(),
                            PatientAlternativeNumber = new ContactDetail(),
                            PatientFirstNextOfKin = new NextOfKin(),
                            PatientLatestMedicalAid = new PatientMedicalAid(),
                            PatientMobileNumber = new ContactDetail(),
                            WorkNumber = new ContactDetail(),
                            HomeNumber = new ContactDetail(),

                            FirstName = currentUser.FirstName,
                            LastName = currentUser.LastName,
                            Email = currentUser.Username,
                            MobileNumber = currentUser.MobileNumber,
                            IdentificationNo = currentUser.IdentificationNo,
                            IdentificationTypeId = currentUser.IdentificationTypeId,
                            PublicIdentifier = currentUser.PublicIdentifier,
                            DefaultPracticeId = defaultPracticeId,
                            AppId = App.SelectedProjectId
                        };
                        // An existing cell contact for this person id is reattached so the mobile
                        // number control shows the stored row instead of a duplicate.
                        if (string.IsNullOrWhiteSpace(currentUser.MobileNumber) == false)
                        {
                            var curItem = (Patient)this.CurrentItem;
                            var existingDefaultContact = await _repo.Database.Table<ContactDetail>().Where(d => d.PersonId == curItem.Id && d.ContactDetailTypeId == ContactDetailTypes.Cell.Value).FirstOrDefaultAsync();
                            if (existingDefaultContact != null) curItem.ContactDetails.Add(existingDefaultContact);
                        }
                    }
                    else if (CurrentItem == null)
                    {
                        var defaultPracticeAnswer = TorretecControls.FirstOrDefault(o => o.PropertyName == nameof(Patient.DefaultPracticeId))?.ControlLookups?.FirstOrDefault()?.Id;
                        Guid? defaultPracticeId = null;

                        if (defaultPracticeAnswer != null && Guid.TryParse(defaultPracticeAnswer, out var parseResult)) defaultPracticeId = parseResult;
                        // A generic new patient. Every child collection and sub-object is created
                        // empty so form bindings never meet null.
                        this.CurrentItem = new Patient
                        {
                            Id = ((_selectedUser.SelectedPatientId ?? Guid.Empty) == Guid.Empty) ? Guid.NewGuid() : _selectedUser.SelectedPatientId.Value,
                            ProjectId = App.SelectedProjectId,
                            Addresses = new List<Address>(),
                            ContactDetails = new List<ContactDetail>(),
                            NextOfKins = new List<NextOfKin>(),
                            MedicalAids = new List<PatientMedicalAid>(),
                            PatientAddress = new Address(),
                            PatientAlternativeNumber = new ContactDetail(),
                            PatientFirstNextOfKin = new NextOfKin(),
                            PatientLatestMedicalAid = new PatientMedicalAid(),
                            PatientMobileNumber = new ContactDetail(),
                            WorkNumber = new ContactDetail(),
                            HomeNumber = new ContactDetail(),
                            DefaultPracticeId = defaultPracticeId,
                            AppId = App.SelectedProjectId
                        };
                    }
                    // A public identifier is only assigned when the patient has none and the
                    // credentials carry a per-project prefix.
                    if (string.IsNullOrEmpty(((Patient)CurrentItem).PublicIdentifier) && this._cred.UniquePerProjectIdentifier != null)
                    {
                        var existingIds =
                        await _repo.Database.Table<Patient>().Where(o => o.PublicIdentifier != null && o.PublicIdentifier.StartsWith(this._cred.UniquePerProjectIdentifier)).ToListAsync();

                        var offset = 0;
                        try
                        {
                            // Takes the highest numeric suffix among "prefix-N" identifiers. For
                            // example, with the offset is 7. An identifier whose
                            // suffix is not an integer, such as A1-2 of another prefix, counts
                            // as 0.
                            offset = existingIds.Select(getIdentifierOrDefault).OrderByDescending(o => o).FirstOrDefault();
                        }
                        catch { }
                        // The stored project offset is a floor. With offset 7 and
                        // ProjectIdentifierOffset 10, the new id is "prefix-11".
                        if (offset < _cred.ProjectIdentifierOffset)
                            offset = _cred.ProjectIdentifierOffset;
                        ((Patient)CurrentItem).PublicIdentifier = $"{this._cred.UniquePerProjectIdentifier}-{offset + 1}";
                        // The base value is saved, not the assigned number, so the next run
                        // recomputes from the stored identifiers.
                        await this._cred.SaveProjectIdentifierOffset(offset);
                    }

                    // pre-load answer groups if necessary
                    bool useNewAppSettingQuestionnairesFormat = Preferences.Get("UseNewPatientQuestionnairesFormat", false);
                    List<Guid> questionnaireGroupAnswerIds = new List<Guid>();

                    // The new format only includes groups in type-1 categories that are linked to
                    // one of the user's roles in the selected organisation. The old format
                    // includes every group in those categories.
                    if (useNewAppSettingQuestionnairesFormat)
                    {
                        var questionnaireCategories = (await _repo.Database.Table<QuestionnaireCategory>().ToListAsync()).Where(o => o.TypeId == 1).Select(o => o.Id).ToList();

                        var userRoles = (await this._repo.Database.Table<OrgUserRole>().Where(o => o.OrganisationId == App.SelectedOrganisationId && o.UserId == _cred.UserId).ToListAsync()).Select(o => o.RoleId).ToList();
                        var questionnaireGroupRoles = await _repo.Database.Table<RoleQuestionnaireGroup>().Where(q => userRoles.Contains(q.RoleId)).ToListAsync();
                        // A join with role links can yield the same group id more than once. The
                        // re-query that follows collapses this to one row per group.
                        var questionnaireGroups = (await _repo.Database.Table<QuestionnaireGroup>().Where(q => questionnaireCategories.Contains(q.QuestionnaireCategoryId)).ToListAsync()).Join(questionnaireGroupRoles, ct => ct.Id, ur => ur.QuestionnaireGroupId, (ct, ur) => ct.Id).ToList();

                        questionnaireGroupAnswerIds = (await _repo.Database.Table<QuestionnaireGroup>().Where(o => questionnaireGroups.Contains(o.Id)).ToListAsync()).Select(o => o.Id).ToList();
                    }
                    else
                    {
                        var questionnaireCategories = (await _repo.Database.Table<QuestionnaireCategory>().ToListAsync()).Where(o => o.TypeId == 1).Select(o => o.Id).ToList();

                        questionnaireGroupAnswerIds = (await _repo.Database.Table<QuestionnaireGroup>().Where(o => questionnaireCategories.Contains(o.QuestionnaireCategoryId)).ToListAsync()).Select(o => o.Id).ToList();
                    }

                    ((Patient)CurrentItem).QuestionnaireGroupAnswers = new List<QuestionnaireGroupAnswer>();
                    foreach (var questionnaire in questionnaireGroupAnswerIds)
                    {
                        // Existing answers are looked up by SelectedPatientId. New answers use the
                        // CurrentItem id, which differs when a new Guid was generated above.
                        var qga = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.PartyId == _selectedUser.SelectedPatientId && o.QuestionnaireGroupId == questionnaire).FirstOrDefaultAsync();

                        QuestionnaireGroupAnswer qGroupAnswer = null;
                        if (qga == null)
                        {
                            qGroupAnswer = new QuestionnaireGroupAnswer
                            {
                                Id = Guid.NewGuid(),
                                Datestamp = DateTime.Now,
                                QuestionnaireGroupId = questionnaire,
                                PartyId = ((Patient)CurrentItem).Id,
                                QuestionnaireItemPropertyItemAnswers = new List<QuestionnaireItemPropertyItemAnswer>(),
                                ServerCreated = false
                            };
                        }
                        else
                        {
                            // Children are loaded recursively so the item answers are present
                            // before mapping.
                            qGroupAnswer = await _repo.Database.GetWithChildrenAsync<QuestionnaireGroupAnswer>(qga.Id, true);
                        }

                        try
                        {
                            // Mapping uses the patient loaded above.
                            await qGroupAnswer.MapValues((ITorretecFormBuilderContext)this, this._repo, this._cred, ((Patient)CurrentItem).Id, true, false, true);
                        }
                        catch (Exception e)
                        {
                            // A failed mapping pauses an attached debugger and otherwise is
                            // ignored, so the group is still added with whatever mapped.
                            System.Diagnostics.Debugger.Break();
                        }

                        ((Patient)CurrentItem).QuestionnaireGroupAnswers.Add(qGroupAnswer);
                    }

                    if (((Patient)CurrentItem).AutoGenerated.GetValueOrDefault())
                        triggerDirty = true;
                    await ((Patient)CurrentItem).LoadExtraFormValues(this._repo);
                }
                else if (CurrentItem is WoundcareAssessment)
                {
                    CurrentItemId = _selectedUser.ConsultationId;
                    // A missing assessment is created with the consultation id, and both dates are
                    // set to now.
                    CurrentItem = (await _repo.Database.GetAllWithChildrenAsync<WoundcareAssessment>(o => o.Id == CurrentItemId)).FirstOrDefault();
                    if (CurrentItem == null)
                        CurrentItem = new WoundcareAssessment()
                        {
                            Id = (Guid)_selectedUser.ConsultationId,
                            FirstWoundcareProgress = new WoundcareProgres { },
                            AssessmentDate = DateTime.Now,
                            DischargeDate = DateTime.Now,
                        };
                    else
                    {
                        var assessment = (WoundcareAssessment)CurrentItem;
                        // The newest progress by Datestamp for this consultation becomes
                        // FirstWoundcareProgress. An empty result falls back to a blank progress.
                        assessment.FirstWoundcareProgress = (await _repo.Database.GetAllWithChildrenAsync<WoundcareProgres>(o => o.WoundcareAssessmentId == _selectedUser.ConsultationId))
                            .OrderByDescending(o => o.Datestamp)
                            .FirstOrDefault();
                        if (((WoundcareAssessment)CurrentItem).FirstWoundcareProgress == null)
                            ((WoundcareAssessment)CurrentItem).FirstWoundcareProgress = new WoundcareProgres();
                    }
                }
                else if (CurrentItem is WoundcareWound)
                {
                    if (CurrentItemId != null)
                    {
                        CurrentItem = (await _repo.Database.GetAllWithChildrenAsync<WoundcareWound>(o => o.Id == CurrentItemId)).FirstOrDefault();
                    }
                    else
                    {
                        CurrentItem = null;
                    }

                    // A new wound gets the next number within the consultation. For example, after
                    // wound 3 the new wound is 4, and the first wound is 1. The new id is also
                    // written to _selectedUser so later navigation sees it.
                    if (CurrentItem == null)
                    {
                        //Get max Wound number
                        var lastWound = await _repo.Database.Table<WoundcareWound>()
                                            .Where(o => o.WoundcareAssessmentId == _selectedUser.ConsultationId)
                                            .OrderByDescending(o => o.WoundNumber)
                                            .FirstOrDefaultAsync();
                        _selectedUser.WoundcareWoundId = Guid.NewGuid();
                        CurrentItem = new WoundcareWound
                        {
                            Id = (Guid)_selectedUser.WoundcareWoundId,
                            WoundNumber = lastWound == null ? 1 : lastWound.WoundNumber + 1,
                            WoundcareLocationId = Guid.Empty,
                            FirstWoundcareWoundProgress = new WoundcareWoundProgres
                            {
                                WoundPhotos = new List<Tuple<PhotoPageModelItem, Position>>(),
                                WoundcareWoundStockOrderItems = new List<WoundcareWoundStockOrderItem>(),
                                WoundcareWoundStockOrderItemsInstances = new ObservableCollection<MultiInstanceModel>()
                            }
                        };
                    }
                    else
                    {
                        // This takes the latest progress of the consultation; without one the
                        // wound gets an empty progress below.
                        var assessment = (await _repo.Database.GetAllWithChildrenAsync<WoundcareProgres>(o => o.WoundcareAssessmentId == _selectedUser.ConsultationId)).OrderByDescending(o => o.Datestamp).FirstOrDefault();
                        // Re-read without children, which replaces the item loaded above.
                        CurrentItem = await _repo.Database.Table<WoundcareWound>().FirstOrDefaultAsync(o => o.Id == this.CurrentItemId);

                        ((WoundcareWound)CurrentItem).FirstWoundcareWoundProgress = new WoundcareWoundProgres();
                        var dependency = (WoundcareWound)CurrentItem;
                        dependency.FirstWoundcareWoundProgress = assessment == null ? null : (
                                    await _repo.Database.GetAllWithChildrenAsync<WoundcareWoundProgres>(
                                        o => o.WoundcareProgressId == assessment.Id && o.WoundcareWoundId == this.CurrentItemId))
                                        .FirstOrDefault();
                        if (((WoundcareWound)CurrentItem).FirstWoundcareWoundProgress == null)
                            ((WoundcareWound)CurrentItem).FirstWoundcareWoundProgress = new WoundcareWoundProgres();

                        if (((WoundcareWound)CurrentItem).FirstWoundcareWoundProgress != null)
                        {
                            if (((WoundcareWound)CurrentItem).FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances == null)
                                ((WoundcareWound)CurrentItem).FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances = new ObservableCollection<MultiInstanceModel>();
                            // Stock rows are ordered by Datestamp so instance numbers (1, 2, 3...)
                            // follow entry order.
                            var byDateStamp = (
                                       await _repo.Database.GetAllWithChildrenAsync<WoundcareWoundStockOrderItem>(
                                           o => o.WoundcareWoundProgressId == ((WoundcareWound)CurrentItem).FirstWoundcareWoundProgress.Id))
                                       .OrderBy(c => c.Datestamp)
                                       .ToList();

                            ((WoundcareWound)CurrentItem).FirstWoundcareWoundProgress.WoundcareWoundStockOrderItems = byDateStamp;
                            // Each stock row becomes one multi-instance entry keyed by the
                            // quantity and stock item control ids, so the repeating control can
                            // show it.
                            if (byDateStamp != null)
                            {
                                var wdCounter = 1;
                                foreach (var wd in byDateStamp.ToList())
                                {
                                    var amountKey = $"{WoundcareWoundStockOrderItem.QuantityControlId}";

                                    var amountStock = $"{WoundcareWoundStockOrderItem.StockItemControlId}";

                                    ((WoundcareWound)CurrentItem).FirstWoundcareWoundProgress.WoundcareWoundStockOrderItemsInstances.Add(new MultiInstanceModel
                                    {
                                        ItemId = wd.Id,
                                        InstanceNum = wdCounter,
                                        Data = new Dictionary<string, object>
                                        {
                                            { amountKey ?? "", wd.QuantityUsed }, { amountStock ?? "", wd.WoundcareStockItemId }
                                        }
                                    });
                                    wdCounter++;
                                }
                            }
                        }
                        await ((WoundcareWound)CurrentItem).FirstWoundcareWoundProgress.LoadExtraFormValues(this._repo);
                    }
                    // Keeps CurrentItemId in step with a newly created wound.
                    CurrentItemId = ((WoundcareWound)CurrentItem).Id;
                }
                else if (CurrentItem is WoundcareProgres)
                {
                    if (CurrentItemId != null)
                    {
                        // The lookup uses the selected progress id, not CurrentItemId. The two are
                        // kept equal by the mismatch check near the top.
                        CurrentItem = (await _repo.Database.GetAllWithChildrenAsync<WoundcareProgres>(o => o.Id == _selectedUser.WoundcareProgressId)).FirstOrDefault();
                    }
                    else
                    {
                        CurrentItem = null;
                    }

                    if (CurrentItem == null)
                    {
                        _selectedUser.WoundcareProgressId = Guid.NewGuid();
                        CurrentItem = new WoundcareProgres
                        {
                            Id = (Guid)_selectedUser.WoundcareProgressId,
                            WoundIds = new ObservableCollection<Guid>(),
                            AssessmentDate = DateTime.Now
                        };
                    }

                    //Get all woundcareawound - Drop Down
                    var table = await _repo.Database.GetAllWithChildrenAsync<WoundcareWound>(o => o.WoundcareAssessmentId == _selectedUser.ConsultationId);
                    // Pick-list entries read "number - location". A missing location leaves the
                    // text after the dash empty.
                    var dropDownTable = table.Select(o => new ControlLookup(o.Id.ToString(), $"{o.WoundNumber} - {o.WoundcareLocation?.Name}")).ToList();
                    ((WoundcareProgres)CurrentItem).WoundIds = new ObservableCollection<Guid>(dropDownTable.Select(o => new Guid(o.Id)).ToList());
                    //update lookup
                    ((DynamicMultipleCheckbox)FormBuilder.ViewControls[WoundcareProgres.WoundsControlId.ToString()]).ControlLookups = new ObservableCollection<ControlLookup>(dropDownTable);
                }
                else if (CurrentItem is WoundcareWoundProgres)
                {
                    CurrentItemId = PageSetup?.Item2;
                    if (CurrentItemId != null)
                    {
                        CurrentItem = (await _repo.Database.GetAllWithChildrenAsync<WoundcareWoundProgres>(o => o.Id == CurrentItemId)).FirstOrDefault();
                    }
                    else
                    {
                        CurrentItem = null;
                    }

                    if (CurrentItem == null)
                    {
                        //Need New
                        CurrentItem = new WoundcareWoundProgres
                        {
                            Id = (Guid)_selectedUser.ConsultationId,
                        };
                    }
                    if (((WoundcareWoundProgres)CurrentItem).WoundcareWoundStockOrderItems == null)
                        ((WoundcareWoundProgres)CurrentItem).WoundcareWoundStockOrderItems = new List<WoundcareWoundStockOrderItem>();
                    ((WoundcareWoundProgres)CurrentItem).WoundcareWoundStockOrderItemsInstances = new ObservableCollection<MultiInstanceModel>();
                    if (((WoundcareWoundProgres)CurrentItem).WoundcareWoundStockOrderItems != null)
                    {
                        var wdCounter = 1;
                        foreach (var wd in ((WoundcareWoundProgres)CurrentItem).WoundcareWoundStockOrderItems.ToList())
                        {
                            var amountKey = $"{WoundcareWoundStockOrderItem.QuantityControlId}";

                            var amountStock = $"{WoundcareWoundStockOrderItem.StockItemControlId}";

                            ((WoundcareWoundProgres)CurrentItem).WoundcareWoundStockOrderItemsInstances.Add(new MultiInstanceModel
                            {
                                ItemId = wd.Id,
                                InstanceNum = wdCounter,
                                Data = new Dictionary<string, object> {
                                { amountKey ?? "", wd.QuantityUsed }, { amountStock ?? "", wd.WoundcareStockItemId }
                            }
                            });
                            wdCounter++;
                        }
                    }
                    await ((WoundcareWoundProgres)CurrentItem).LoadExtraFormValues(this._repo);
                }
                if (this.FormBuilder != null)
                {
                    // The change handler is detached while values are bulk-written, so the refresh
                    // is not treated as user edits. It is reattached once visibility is reset.
                    this.ControlValues.PropertyChanged -= ControlValues_PropertyChanged;

                    this.FormBuilder.RefreshPropertyValues(TorretecControls);
                    if (CurrentItem is Patient)
                    {
                        var CurrentPatient = CurrentItem as Patient;
                        // update fixed fields
                        this.ControlValues[FixedControlIds.Gender.ToString()] = CurrentPatient.Gender;
                        this.ControlValues[FixedControlIds.Age.ToString()] = CurrentPatient.Age;
                        this.ControlValues[FixedControlIds.NationalityControlId.ToString()] = CurrentPatient.Nationality;
                        this.ControlValues[FixedControlIds.DobControlId.ToString()] = CurrentPatient.DOB;
                    }


                    // Visibility is recomputed after all values are set, because dependents key
                    // off those values.
                    this.FormBuilder.ResetVisDependents(this.FormBuilder.Controls);

                    // The loaded values become the baseline that edits are compared with, as a
                    // form built before they loaded (woundcare) took its baseline from the blank form.
                    SetupControlValues();
                    // Focusing must run on the UI thread. Any failure is ignored because focus is
                    // cosmetic.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            if (this.FormBuilder?.MainStack?.Children?.Count > 0)
                            {
                                var firstView = this.FormBuilder?.MainStack?.Children.FirstOrDefault();
                                if (firstView != null && firstView.IsFocused == false)
                                    firstView.Focus();
                            }
                        }
                        catch
                        {
                        }
                    });
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string, bool>("Startup", "Startup", true);
                });

            }

            // "Startup" is sent on every call, and a second time from the main thread after a
            // reload.
            MessagingCenter.Send<string, bool>("Startup", "Startup", true);
            MasterLoading = false;
            // ReloadPending was cleared earlier, so in practice only wasBlank triggers the page
            // refresh.
            if (ReloadPending || wasBlank)
                RefreshPage?.Invoke(null, null);
        }

        void TriggerFormbuilderChanges(object sender, PropertyChangedEventArgs e)
        {
            // Dictionary change notifications arrive as "Item[key]". Dropping the last character
            // and the "Item[" prefix leaves the control key, e.g. "Item[abc]" becomes "Item[abc"
            // and then "abc".
            var propertyName = e.PropertyName.Substring(0, e.PropertyName.Length - 1).Replace("Item[",  "");
            if(CurrentItem is WoundcareWound w)
            {
                // Wound and wound-progress handlers get the sender and run on the main thread. The
                // patient handler gets no sender and runs on a background task.
                Device.BeginInvokeOnMainThread(async delegate
                {
                    await w.PropertyChanged(propertyName, FormBuilder, _repo, sender);
                });
            }
            else if (CurrentItem is WoundcareWoundProgres w2)
            {
                Device.BeginInvokeOnMainThread(async delegate
                {
                    await w2.PropertyChanged(propertyName, FormBuilder, _repo, sender);
                });
            }
            else if (CurrentItem is Patient p)
            {
                Task.Factory.StartNew(async () =>
                {
                    await p.PropertyChanged(propertyName, FormBuilder, _repo);
                });
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            PageSetup = initData as Tuple<ProfileBuilderSetup, Guid?>;
            // Form actions can call these by name. Each pushes its popup on the main thread and
            // reports success at once, without waiting for the push.
            ContextFunctions.Add("NavPatientHome", async (o) =>
            {
                Device.BeginInvokeOnMainThread(async delegate
                {
                    var popup = new PatientPopup("Details");
                    await PopupNavigation.Instance.PushAsync(popup, false);
                });

                return true;
            });

            ContextFunctions.Add("OpenDigitalCabinet", async (o) =>
            {
                Device.BeginInvokeOnMainThread(async delegate
                {
                    var popup = new PatientPopup("DigitalCabinet");
                    await PopupNavigation.Instance.PushAsync(popup, false);
                });

                return true;
            });

            TorretecControls = new List<TorretecControl>();

            // The patient messages below load a patient into the form, so only a patient form takes them.
            if (_setup?.Type != typeof(Patient))
                return;

            MessagingCenter.Instance.Subscribe<string, Guid>("PatientSelectedMessage", "RefreshPatient", (o, i) =>
            {
                Device.BeginInvokeOnMainThread(async delegate
                {
                    // An empty id means no patient was chosen. The context property is set to true
                    // only when the host context is the patient's IsAtRisk flag, and to false for
                    // any other non-blank context; a form not built yet has no context.
                    if (i == Guid.Empty)
                    {
                        if (!string.IsNullOrWhiteSpace(FormBuilder?.Context.Host.ContextBy))
                        {
                            if (FormBuilder.Context.Host.ContextBy == $"{nameof(Patient)}{nameof(Patient.IsAtRisk)}")
                                ControlValues[FormBuilder.Context.Host.ContextPropertyId.ToString()] = true;
                            else
                                ControlValues[FormBuilder.Context.Host.ContextPropertyId.ToString()] = false;
                        }
                            
                    }
                    else
                    {
                        PageTitle = $"Profile Builder";

                        CurrentItem = await _repo.Master.GetAsync<Patient>(o => o.Id == i);
                        
                        CurrentItemId = ((Patient)CurrentItem).Id;
                        // Clear every control value so nothing from the previous record carries
                        // over to the newly loaded item, which the form loads when it next appears.
                        ControlValues.ForEach((k, v) => ControlValues[k] = null);
                        ReloadPending = true;
                    }
                });
            });

            MessagingCenter.Instance.Subscribe<string, Guid>("PatientSelectedMessage", "RefreshPatientViews", (o, i) =>
            {
                Device.BeginInvokeOnMainThread(async delegate
                {
                    // An empty id clears the selection and names no patient to load.
                    if (i == Guid.Empty)
                        return;
                    CurrentItem = await _repo.Master.GetAsync<Patient>(o => o.Id == i);
                    CurrentItemId = ((Patient)CurrentItem).Id;
                });
            });

            Task.Factory.StartNew(async () =>
            {
                
			});

        }
        public async Task<bool> ValidatePatientNotExists(Guid? identificationTypeId, string identificationNo)
        {
            // Without both an identification type and a number there is nothing to match, so no
            // request is made.
            if (!identificationTypeId.HasValue || string.IsNullOrEmpty(identificationNo))
                return false;

            // Check the server for patients with the same identification. Every path returns
            // false, so callers never read a match from the result; a match is offered through a
            // popup instead.
            var dups = await _webApi.PostAsync<List<Patient>>("api/patient/mobileDuplicates", new { identificationTypeId, identificationNo });

            if (dups.Success)
            {
                if (dups.Data.Count > 0)
                {
                    var identificationTypeIdControl = TorretecControls.FirstOrDefault(o => o.PropertyName == $"CurrentItem.{nameof(Patient.IdentificationTypeId)}");
                    var identificationNoControl = TorretecControls.FirstOrDefault(o => o.PropertyName == $"CurrentItem.{nameof(Patient.IdentificationNo)}");

                    // The request is awaited, so the user may have edited the fields meanwhile.
                    // The popup is shown only if both fields still hold the values that were sent,
                    // so a stale reply can't offer patients for old input.
                    var currentIdentificationTypeId = (Guid?)ControlValues[identificationTypeIdControl.BindingControlId];

                    if (currentIdentificationTypeId != identificationTypeId
                        || ControlValues[identificationNoControl.BindingControlId]?.ToString() != identificationNo)
                        return false;

                    var popup = new DuplicatePatientPopup();
                    popup.PatientDisplay = App.PatientDisplayName;
                    popup.PatientDisplayMultiple = App.PatientDisplayNameMultiple;
                    popup.Patients = new System.Collections.ObjectModel.ObservableCollection<Patient>(dups.Data);
                    // Choosing a patient does not change this page directly. It broadcasts the
                    // patient id on "PatientSelectedMessage" / "Selected", and subscribers load
                    // that patient.
                    popup.OnPatientSelected += async (s, e) =>
                    {
                        GettingThingsReady = true;

                        // Add minor delay for animation
                        if (Device.Idiom == TargetIdiom.Tablet)
                            await Task.Delay(300);


                        MessagingCenter.Instance.Send("PatientSelectedMessage", "Selected", popup.SelectedPatient.Id);
                    };

                    // The reply can arrive off the UI thread, and popups must be pushed on the
                    // main thread.
                    Device.BeginInvokeOnMainThread(async delegate
                    {
                        await PopupNavigation.Instance.PushAsync(popup, false);
                    });
                }

            }

            return false;
        }

        public int UploadPerc
        {
            get => _UploadPerc;
            set
            {
                if (_UploadPerc == value)
                    return;

                _UploadPerc = value;
                RaisePropertyChanged();
            }
        }

        public string UploadProgress
        {
            get => _UploadProgress;
            set
            {
                if (string.Equals(_UploadProgress, value, StringComparison.Ordinal))
                    return;

                _UploadProgress = value;
                RaisePropertyChanged();
            }
        }

        public bool GettingThingsReady
        {
            get => _GettingThingsReady;
            set
            {
                if (_GettingThingsReady == value)
                    return;

                _GettingThingsReady = value;
                RaisePropertyChanged();
            }
        }


        public bool MasterLoading
        {
            get => _MasterLoading;
            set
            {
                if (_MasterLoading == value)
                    return;

                _MasterLoading = value;
                RaisePropertyChanged();
            }
        }

       

        public string ProgressText
        {
            get => _ProgressText;
            set
            {
                if (string.Equals(_ProgressText, value, StringComparison.Ordinal))
                    return;

                _ProgressText = value;
                RaisePropertyChanged();
            }
        }

        object _currentItem;
        public object CurrentItem
        {
            get
            {
                return _currentItem;;
            }
            set
            {
                // Equals compares by reference unless the item type overrides it, so assigning the
                // same record again raises no change.
                if (Equals(_currentItem, value)) return;
                _currentItem = value;
                RaisePropertyChanged(nameof(CurrentItem));
            }
        }
        string _PageTitle;

        public string PageTitle
        {
            get
            {
                return _PageTitle;
            }
            set
            {
                if (string.Equals(_PageTitle, value, StringComparison.Ordinal))
                    return;

                _PageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }


        ICommand _newItem;
        ICommand _cancelItem;


        string _ProgressText;
        bool _MasterLoading = false;
        bool _GettingThingsReady = false;

        string _UploadProgress;
        int _UploadPerc = 0;
    }
}
