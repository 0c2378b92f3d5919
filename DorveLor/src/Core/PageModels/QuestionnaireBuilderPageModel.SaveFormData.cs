/*
 * Saves the questionnaire form. It validates the form and may ask the user to confirm missing
 * compulsory fields. It attaches any pending GPS fix to the consultation, writes the control
 * values onto CurrentItem and persists it. It then queues SyncAction rows that depend on the kind
 * of questionnaire: non-linked, patient, batch or consultation. After that it marks the save in
 * ControlValues, refreshes the menu, runs background template actions, chooses how to leave the
 * page, queues any report action and triggers a background sync. The Save button runs it with no
 * sender, which is the non-silent path that shows toasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CYVOVAN.Core.Models;
using CYVOVAN.Core.Models.Mobile;
using Acr.UserDialogs;
using FreshMvvm;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Repository.Models.ViewModels;
using Xamarin.Forms;
using static Repository.Constants;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder;
using SQLite;
using Xamarin.Essentials;
using DorveLor.Bootstrap.Constants;
using Repository.Interfaces;
using DorveLor.Core.Navigation.Containers;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshBasePageModel, Torretec.Common.FormBuilder.Interfaces.ITorretecFormBuilderContext, IBuilderPageModel
    {
        public async Task SaveFormData(object sender = null)
        {
            // Any non-null sender makes the save silent, which suppresses the toasts and the
            // non-silent navigation branch; the modal pop and the batch message still happen.
            var isSilent = sender != null;
            var validationResult = await GetMissingRequiredFields();
            // Only an empty list from GetMissingRequiredFields lets the save go ahead; otherwise
            // the else branch at the end just unlocks the page.
            if (validationResult.Count == 0)
            {
                // Compulsory gaps are softer than required ones: the user may choose Continue and
                // save anyway, while Review returns before anything is written.
                if (MissingCompulsoryFields.Count > 0)
                {
                    var shouldContinue = await UserDialogs.Instance.ConfirmAsync(
                        "Not all required fields have been captured. Would you like to continue saving or review the data?",
                        "Missing required fields", "Continue", "Review");
                    if (!shouldContinue)
                    {
                        LoadingText = "Loading...";
                        MasterLoading = false;
                        if (!isSilent)
                            UserDialogs.Instance.Toast(
                                $"Not Saved. {MissingCompulsoryFields.Count} validation error(s) needs your attention");

                        return;
                    }
                }

                MasterLoading = true;
                LoadingText = "Saving...";
                // Patient questionnaires and pages without a ConsultationId skip the consultation
                // and GPS handling entirely.
                if (!IsPatientQuestionnaire && ConsultationId != null)
                {
                    #region Consultation

                    var consultation = await _repo.Database.Table<Consultation>()
                        .Where(o => o.Id == this.ConsultationId).FirstOrDefaultAsync();
                    // A pending location task is awaited here, so the save can block on the GPS
                    // fix; the field is cleared afterwards so a later save does not reuse the same
                    // task.
                    if (_currentLocationTask != null)
                    {
                        MasterLoading = true;
                        LoadingText = $"Waiting for GPS Location...";
                        var currentLocation = await _currentLocationTask;
                        _currentLocationTask = null;
                        MasterLoading = true;
                        if (currentLocation != null)
                        {
                            // If the consultation is not yet in the database, the coordinates go
                            // onto the in-memory credentials consultation, which the block below
                            // then inserts with them already set.
                            if (consultation == null)
                            {
                                _patientCreds.Consultation.Lat = currentLocation.Latitude;
                                _patientCreds.Consultation.Long = currentLocation.Longitude;
                                _patientCreds.Consultation.GpsAccuracy = currentLocation.Accuracy;
                            }
                            else
                            {
                                consultation.Lat = currentLocation.Latitude;
                                consultation.Long = currentLocation.Longitude;
                                consultation.GpsAccuracy = currentLocation.Accuracy;

                                // An existing row is updated in place, and each update queues its
                                // own SyncAction so the new coordinates are sent.
                                await _repo.InsertOrUpdate(consultation);

                                await _repo.Insert(new SyncAction(typeof(Consultation))
                                {
                                    AffectedId = consultation.Id,
                                    FromBroker = false
                                });
                            }
                        }

                        LoadingText = null;
                        MasterLoading = false;
                    }

                    // This inserts the credentials consultation only when no stored row was found,
                    // so a consultation is written at most once per save by this block.
                    if (consultation == null && _patientCreds.Consultation != null)
                    {
                        await _repo.InsertOrUpdate(_patientCreds.Consultation);
                        await _repo.Insert(new SyncAction(typeof(Consultation))
                        {
                            AffectedId = _patientCreds.Consultation.Id,
                            FromBroker = false
                        });
                    }

                    #endregion
                }

                #region Pull Forward


                // This is a deferred LINQ query over FormBuilder.Controls, so it is re-evaluated
                // every time it is enumerated, including by the Count() check near the end.
                var rulerSlider = FormBuilder.Controls
                    .Where(o => o.ControlType == TorretecControlType.RulerSlider);
                // The copy of TypedValue into StoredTypedValue is posted to the main thread and is
                // not awaited, so it may run after the later steps of this method have started.
                Device.BeginInvokeOnMainThread(() =>
                    {
                        //Initial Value
                        _ = CalculateTopXControls("x", 4);
                        foreach (var control in rulerSlider)
                        {
                            control.StoredTypedValue = control.TypedValue;
                        }
                    });

                //Calculate visiblity again for off save questions... We don't want to "clean" them for validation. so we save first and calc visiblity again with existing answers and clean the off screen ones
                FormBuilder.CalcVisibilityOnSave();

                // Dirty tracking is reset before the values are mapped and again after the save is
                // marked, so neither step leaves controls flagged as unsaved.
                DirtyControls.Clear();

                // The control values are written onto CurrentItem before it is persisted.
                await MapValues(true, true);

                // The answer is stored together with its child rows.
                await _repo.InsertOrUpdateWithChildrenAsync(CurrentItem);

                //Send to cloud
                var qigaActions = await _repo.Database.Table<SyncAction>().Where(o =>
                    ((o.MobileDbType == typeof(DigitalCabinet).Name || o.MobileDbType == typeof(DigitalCabinetDocument).Name)
                     && (o.GroupingId == ConsultationId || o.GroupingId == ((QuestionnaireGroupAnswer) CurrentItem).Id)
                     && o.Processed == false))
                    .ToListAsync();
                // The actions are re-stamped one millisecond apart from now, in their existing
                // DateAdded order. For example, three actions become now, now+1ms and now+2ms, so
                // they keep their relative order while all being dated at this save.
                qigaActions = qigaActions.OrderBy(o => o.DateAdded).ToList();

                var d = DateTime.Now;
                var i = 0;
                foreach (var action in qigaActions)
                {
                    action.DateAdded = d.AddMilliseconds(i);
                    i++;
                    await _repo.InsertOrUpdate(action);
                }

                await CustomProjectSaving();

                #endregion

                #region Convert to Patient Logic

                // A non-linked questionnaire can trigger a ConvertToPatient context function, but
                // only when a property item with a "ConvertToPatient" dependant is currently
                // visible.
                if (IsNonLinkedQuestionnaire)
                {
                    if (QuestionnaireGroup.QuestionnaireItems.Any(o =>
                        o.QuestionnaireItemPropertyItems.Any(i =>
                            i.QuestionnaireDependants.Any(u => u.QuestionValue == "ConvertToPatient"))))
                    {
                        // check we visible!
                        var depIds = QuestionnaireGroup.QuestionnaireItems
                            .SelectMany(qi => qi.QuestionnaireItemPropertyItems,
                                (qi, qipi) => new {qi, qipi})
                            .SelectMany(a => a.qipi.QuestionnaireDependants.Where(o => o.QuestionValue == "ConvertToPatient"),
                                (a, dep) => a.qipi.Id).ToList();

                        var visible = false;
                        foreach (var depId in depIds)
                        {
                            // An Id that is missing from ControlVisibility counts as not visible;
                            // a single visible Id is enough.
                            if (ControlVisibility.ContainsKey(depId.ToString()) &&
                                ControlVisibility[depId.ToString()]) visible = true;
                        }

                        // The conversion runs only if a handler is registered under that key, and
                        // it is awaited before the sync action is queued.
                        if (visible && ContextFunctions.ContainsKey("ConvertToPatient"))
                        {
                            await ContextFunctions["ConvertToPatient"](null);
                        }
                    }

                    #region NonLinkQuestionnaire

                    //Send to cloud
                    await _repo.Insert(new SyncAction(typeof(QuestionnaireGroupAnswer))
                    {
                        AffectedId = QuestionnaireGroupId,
                        GroupingId = ConsultationId,
                        ExtraData = JsonConvert.SerializeObject(new Tuple<Guid?, Guid?, Guid?>(ConsultationId,
                            ((QuestionnaireGroupAnswer) CurrentItem).Id, null)),
                        FromBroker = false,
                    });

                    ReloadPending = true;
                    #endregion
                }
                else if (IsPatientQuestionnaire)
                {
                    #region PatientQuestionnaire Send to cloud

                    // A patient questionnaire syncs the selected patient rather than a
                    // questionnaire answer.
                    await _repo.Insert(new SyncAction(typeof(Patient))
                    {
                        AffectedId = _patientCreds.SelectedPatientId,
                        FromBroker = false
                    });

                    #endregion
                }
                else if (ConsultationBatchId != null)
                {
                    #region Batch Update

                    // Saving into a batch clears its new-batch flag when the batch row exists; the
                    // sync actions below are queued even if it does not.
                    var consultBatch = await _repo.Database.Table<ConsultationBatch>()
                        .Where(s => s.Id == ConsultationBatchId).FirstOrDefaultAsync();
                    if (consultBatch != null)
                    {
                        consultBatch.IsNewBatch = false;
                        await _repo.InsertOrUpdate(consultBatch);
                    }

                    //Send to cloud
                    await _repo.Insert(new SyncAction
                    {
                        AffectedId = QuestionnaireGroupId,
                        GroupingId = ConsultationBatchId,
                        FromBroker = false,
                        CustomSyncType = Constants.CustomSyncActions.CreateConsultationBatch
                    });

                    //Send to cloud
                    await _repo.Insert(new SyncAction(typeof(QuestionnaireGroupAnswer))
                    {
                        AffectedId = QuestionnaireGroupId,
                        GroupingId = ConsultationBatchId,
                        ExtraData = JsonConvert.SerializeObject(new Tuple<Guid?, Guid?, Guid?>(null,
                            QuestionnaireGroupAnswerId,
                            ConsultationBatchId)),
                        FromBroker = false
                    });

                    #endregion
                }
                else
                {
                    #region Update Cache

                    // This takes the newest Datestamp among the saved answers; it is null when
                    // there are no answers, and then the consultation date is left as it is.
                    var myDate = ((QuestionnaireGroupAnswer) CurrentItem).QuestionnaireItemPropertyItemAnswers
                        .OrderByDescending(o => o.Datestamp)
                        .FirstOrDefault()?.Datestamp;
                    if (myDate != null)
                    {
                        //Update Consult Date Time
                        var c = await _repo.Database.Table<Consultation>()
                            .Where(o => o.Id == ConsultationId).FirstOrDefaultAsync();
                        if (c != null)
                        {
                            // The consultation date only moves forward. For example, with a
                            // consultation at 09:00 and a newest answer at 10:30, it becomes
                            // 10:30; with an answer at 08:00 it is left unchanged.
                            if (c.Datestamp < myDate.GetValueOrDefault())
                            {
                                c.Datestamp = myDate.Value;
                                await _repo.InsertOrUpdate(c);
                            }
                        }
                    }

                    await _repo.Insert(new SyncAction(typeof(QuestionnaireGroupAnswer))
                    {
                        AffectedId = QuestionnaireGroupId,
                        GroupingId = ConsultationId,
                        ExtraData = JsonConvert.SerializeObject(new Tuple<Guid?, Guid?, Guid?>(ConsultationId,
                            QuestionnaireGroupAnswerId,
                            null)),
                        FromBroker = false
                    });

                    #endregion
                }

                #endregion

                ControlValues
                        .PropertyChanged -= ControlValues_PropertyChanged; //Fix a pagemodel reference not cleaned up
                // SaveTriggered is written while the handler is detached, so setting it does not
                // run ControlValues_PropertyChanged.
                ControlValues[FixedControlIds.SaveTriggered] = "1";
                ControlValues
                        .PropertyChanged += ControlValues_PropertyChanged; //Fix a pagemodel reference not cleaned up

                DirtyControls.Clear();

                // The shell's menu page model refreshes which questionnaires it shows, so it can
                // reflect this save.
                await ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).RefreshQuestionnaireVisibility();

                MasterLoading = false;

                //Run Any Template Adds etc Here
                var templateActionReceives = await QuestionnaireGroup.HandleBackgroundQuestionnaireGroupActions(
                    _repo, _cred.UserId, ContextFunctions, _patientCreds.IsPatientApp, ConsultationId,
                    _patientCreds.SelectedPatientId);

                var customLogic = templateActionReceives;

                //How to we exit?
                if (CurrentPage.Navigation.ModalStack.Any())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await CurrentPage.Navigation.PopModalAsync();
                    });
                }
                else if (ConsultationBatchId.HasValue && ConsultationBatchId != Guid.Empty)
                {
                    //Batches work off the release page
                    ReloadPending = true;
                    MessagingCenter.Instance.Send<string, Guid>("ConsultationBatchSelected", "SelectedBatch",
                        this.ConsultationBatchId.Value);
                }
                else if (!isSilent)
                {
                    UserDialogs.Instance.Toast("Saved", TimeSpan.FromSeconds(1));

                    if (customLogic)
                    {
                        //Patient specifc try to go back to patient home
                        if (((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).Items
                            .Where(o => !o.IsButton)
                            .Count() > 1)
                        {
                            ((ShellMasterDetailContainer)_shell).SetIsPresented(true);
                        }
                        else
                        {
                            if (((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).Items
                                    .Where(o => o.IsButton)
                                    .Count() == 0 &&
                                rulerSlider.Count() == 0)
                            {
                                // The patient app goes to its home page, and the other app goes to
                                // the patient home.
                                if (_patientCreds.IsPatientApp)
                                    ((ShellMasterDetailContainer)_shell).NavigateHome();
                                else
                                    ((ShellMasterDetailContainer)_shell).NavigatePatientHome();
                            }
                        }
                    }
                }

                // The control values are set up again after the save and the exit choice.
                SetupControlValues();

                //Generate Report
                if (App.SelectedProjectId == new Guid("647289E7-E319-4897-AA90-A007941B7C69"))
                {
                    //Send Report to be generated by backend
                    var syncAction = new SyncAction
                    {
                        CustomSyncType = "TBExcelAudit",
                        AffectedId = ((QuestionnaireGroupAnswer) CurrentItem).Id,
                        FromBroker = false,
                        ExtraData = nameof(QuestionnaireGroupAnswer),
                        Priority = 3,
                        AllowInfiniteRetries = true, //always trying
                        AllowOffline = true
                    };
                    await _repo.Insert(syncAction);
                    _repo.TriggerBackgroundSync();
                }
                else if (ProjectSpecificSettings.CreateModalityPatientNdoh == true)
                {
                    //Send Report to be generated by backend
                    var syncAction = new SyncAction
                    {
                        CustomSyncType = "TBExcelAudit",
                        AffectedId = ((QuestionnaireGroupAnswer) CurrentItem).Id,
                        FromBroker = false,
                        ExtraData = nameof(QuestionnaireGroupAnswer),
                        Priority = 3,
                        AllowInfiniteRetries = true, //always trying
                        AllowOffline = true
                    };
                    await _repo.Insert(syncAction);
                }

                // This runs on every successful save, so the queued sync actions are sent without
                // waiting for another trigger.
                _repo.TriggerBackgroundSync();
            }
            else
            {
                LoadingText = "Loading...";
                //Unlock Tab
                MasterLoading = false;
                if (!isSilent)
                    UserDialogs.Instance.Toast(
                        $"Not Saved. {validationResult.Count} validation error(s) needs your attention");
            }

            // This runs on every path except the Review return, so the loading text is back to its
            // default after both a save and a failed validation.
            LoadingText = "Loading...";
        }

        /// <summary>
        /// The form's Save button.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new Command(async () => await SaveFormData()));
        /// <summary>
        /// The Save command is built lazily on first access and kept in this field, so the same
        /// command instance is returned each time.
        /// </summary>
        private ICommand _saveCommand;

        /// <summary>
        /// The top-X calculation over ruler sliders. This app holds no rule for it and builds no
        /// ruler-slider control (ControlFactory shows one as a label), so there is nothing to work out.
        /// </summary>
        private Task CalculateTopXControls(string identifier, int count) => Task.CompletedTask;
    }
}
