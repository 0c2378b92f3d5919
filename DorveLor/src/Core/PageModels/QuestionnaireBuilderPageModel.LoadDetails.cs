/*
 * Loads a questionnaire page's saved answers and context each time it is shown, but rebuilds the
 * form only when a reload was flagged or when the consultation, patient, batch or answer
 * identifiers in the shared patient credentials differ from the ones last loaded. The rebuild
 * detaches the value-change handler, resets the form builder, seeds fixed control values from the
 * patient and consultation, reattaches the handler, then finds or creates the
 * QuestionnaireGroupAnswer and maps it into the form. After either path it copies the non-fixed
 * values of every builder page open in the shell into AllFormValues, applies date limits, and
 * clears the loading flags.
 */
using FreshMvvm;
using Torretec.Common;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using CYVOVAN.Core.Models.Mobile;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using static Repository.Constants;
using Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Device = Xamarin.Forms.Device;
using Torretec.Interfaces;
using Xamarin.Forms;
using Telerik.XamarinForms.ConversationalUI;
using Telerik.XamarinForms.DataGrid;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.Helpers;
using SQLite;
using Xamarin.Essentials;
using CYVOVAN.Core.Models;
using MediaFile = Plugin.Media.Abstractions.MediaFile;
using PCLStorage;
using System.IO;
using File = System.IO.File;
using Directory = System.IO.Directory;
using FFImageLoading.Forms;
using Torretec.Common.Formbuiler.Controls;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        /// <summary>
        /// Extra form data is populated on every call, while the rebuild branch stores the
        /// identifiers it loaded for, so a second call with unchanged credentials skips straight to
        /// the shared-value and date steps.
        /// </summary>
        public async Task LoadDetails()
        {
            IsReadOnly = _patientCreds.ConsultationReadOnly;

            await QuestionnaireGroup.PopulateExtraFormData(_repo, _patientCreds.SelectedPatientId, ConsultationId, FormBuilder, QuestionnaireGroupId);

            // Fetched before the branch because the read-only path and the date limits below use
            // it; the editable path fetches it again.
            var consultation = await _repo.Database.Table<Consultation>().Where(o => o.Id == _patientCreds.ConsultationId).FirstOrDefaultAsync();

            // A consultation questionnaire compares ConsultationId, a patient questionnaire
            // compares PartyId. For example, if consultation A was loaded and the credentials now
            // point to B, the form rebuilds; if they still point to A with the same answer and
            // batch ids, it does not.
            if (ReloadPending || ((!IsPatientQuestionnaire && _patientCreds.ConsultationId != ConsultationId) || (IsPatientQuestionnaire && _patientCreds.SelectedPatientId != PartyId) || _patientCreds.QuestionnaireGroupAnswerId != QuestionnaireGroupAnswerId || ConsultationBatchId != _patientCreds.ConsultationBatchId))
            {
                MasterLoading = true;
                _currentLocationTask = null;
                int workFlowId = 0;

                // All four credential links being null marks an unlinked questionnaire; a new
                // answer for it gets AppId set to the selected project.
                IsNonLinkedQuestionnaire = (_patientCreds.ConsultationId == null && _patientCreds.SelectedPatientId == null && _patientCreds.Consultation == null && _patientCreds.ConsultationBatchId == null);

                if (!IsReadOnly)
                {
                    Guid? consultationTypeId = null;
                    consultation = await _repo.Database.Table<Consultation>().Where(o => o.Id == _patientCreds.ConsultationId).FirstOrDefaultAsync();

                    if (consultation != null)
                    {
                        consultationTypeId = consultation.ConsultationTypeId;
                        workFlowId = consultation.WorkFlowId;
                    }
                    else { consultationTypeId = _patientCreds.Consultation?.ConsultationTypeId; workFlowId = _patientCreds.Consultation?.WorkFlowId ?? 0; }

                    if (consultationTypeId != null)
                    {
                        var existingType = await _repo.Database.Table<ConsultationType>().Where(o => o.Id == consultationTypeId)
                            .FirstOrDefaultAsync();

                        if (existingType != null)
                        {
                            var consultationType = await _repo.Database.GetWithChildrenAsync<ConsultationType>(consultationTypeId);

                            if (consultationType != null)
                            {
                                // Location tracking starts only when the consultation type has a
                                // geo-location entry for the current project, and is queued on the
                                // main thread without being awaited.
                                if (consultationType.ConsultationTypeGeoLocations != null && consultationType.ConsultationTypeGeoLocations.Any(o => o.ProjectId == App.SelectedProjectId))
                                {
                                    Device.BeginInvokeOnMainThread(InitLocation);
                                }
                            }
                        }
                    }
                }
                else
                    if (consultation != null) workFlowId = consultation.WorkFlowId;

                ReloadPending = false;

                // The handler is detached so that resetting the form and seeding fixed values
                // below do not trigger change processing; it is reattached once seeding is done.
                ControlValues.PropertyChanged -= ControlValues_PropertyChanged;

                FormBuilder?.ResetForm();

                if (_patientCreds.SelectedPatientId != null)
                {
                    var patient = await _repo.Database.Table<Patient>().FirstOrDefaultAsync(o => o.Id == _patientCreds.SelectedPatientId);

                    if (patient != null)
                    {
                        ControlValues[FixedControlIds.Gender.ToString()] = ((Person)patient).Gender;
                        ControlValues[FixedControlIds.Age.ToString()] = ((Person)patient).Age;
                        ControlValues[FixedControlIds.NationalityControlId.ToString()] = ((Person)patient).Nationality;
                        ControlValues[FixedControlIds.IdentificationTypeControlId.ToString()] = ((Person)patient).IdentificationTypeId;
                        ControlValues[FixedControlIds.IdentificationNoControlId.ToString()] = ((Person)patient).IdentificationNo;
                        ControlValues[FixedControlIds.DobControlId.ToString()] = ((Person)patient).DOB;
                    }

                }

                // Fixed values are stored as strings: "1" outside the patient app, "0" inside it.
                ControlValues[FixedControlIds.IsSpApp] = _patientCreds.IsPatientApp ? "0" : "1";
                ControlValues[FixedControlIds.ProjectId] = App.SelectedProjectId;
                // A prepended workflow wins and is stored as its integer value, e.g. value 3
                // becomes "3"; otherwise the consultation's workflow id is used, which stays 0
                // when no consultation was found.
                ControlValues[FixedControlIds.WorkflowId] = _patientCreds.PrependWorkflow.HasValue ? ((int)_patientCreds.PrependWorkflow.Value).ToString() : workFlowId.ToString();
                ControlValues[FixedControlIds.ConsultationTypeId] = consultation?.ConsultationTypeId ?? _patientCreds.Consultation?.ConsultationTypeId;
                ControlValues[FixedControlIds.SaveTriggered] = "0";

                ControlValues.PropertyChanged += ControlValues_PropertyChanged;

                // Storing these identifiers is what makes the reload check false on the next call
                // unless the credentials change.
                ConsultationId = _patientCreds.ConsultationId;
                PartyId = _patientCreds.SelectedPatientId;
                ConsultationBatchId = _patientCreds.ConsultationBatchId;
                QuestionnaireGroupAnswerId = _patientCreds.QuestionnaireGroupAnswerId;

                // Each link that is set may match, the group id must match, and a null answer id
                // or instance acts as a wildcard; the first matching row is used.
                var item = await _repo.Database.Table<QuestionnaireGroupAnswer>()
                    .Where(o =>
                        ((PartyId != null && o.PartyId == PartyId) || (ConsultationId != null && o.ConsultationId == ConsultationId) || (ConsultationBatchId != null && o.ConsultationBatchId == ConsultationBatchId))
                        && o.QuestionnaireGroupId == QuestionnaireGroupId
                        && (QuestionnaireGroupAnswerId == null || QuestionnaireGroupAnswerId == o.Id)
                        && (QuestionnaireGroupAnswerInstance == null || o.Instance == QuestionnaireGroupAnswerInstance))
                    .FirstOrDefaultAsync();

                if (item == null)
                {
                    // Nothing is saved here. The requested answer id is reused when given, and
                    // ConsultationId is set only for a non-patient questionnaire with a null or
                    // empty batch id.
                    CurrentItem = new QuestionnaireGroupAnswer()
                    {
                        Id = QuestionnaireGroupAnswerId ?? Guid.NewGuid(),
                        ChangedBy = _cred.UserId.ToString(),
                        Datestamp = DateTime.Now,
                        QuestionnaireGroupId = QuestionnaireGroupId,
                        ConsultationId = IsPatientQuestionnaire ? null : (ConsultationBatchId == Guid.Empty || ConsultationBatchId == null) ? ConsultationId : null,
                        PartyId = IsPatientQuestionnaire ? _patientCreds.SelectedPatientId : null,
                        QuestionnaireItemPropertyItemAnswers = new List<QuestionnaireItemPropertyItemAnswer>() ,
                        ServerCreated = false,
                        AppId = IsNonLinkedQuestionnaire ? App.SelectedProjectId : null,
                        ConsultationBatchId = ConsultationBatchId,
                        Instance = QuestionnaireGroupAnswerInstance
                    };
                }
                else
                {
                    // Loaded with children so its item answers are present when values are mapped
                    // into the form.
                    CurrentItem = await _repo.Database.GetWithChildrenAsync<QuestionnaireGroupAnswer>(item.Id);
                }


                // The form is reset before saved answers are mapped, and control values are set up
                // only after mapping.
                await OnResetForm();
                await MapValues();

                SetupControlValues();

                HidePopups();

                RefreshPage?.Invoke(null, null);

                if (FormBuilder.Controls != null)
                {
                    // A group is visible when any of its controls is visible; for example, a group
                    // of three controls with one visible gets true, stored under the group id's
                    // string.
                    var questionnaireGroups = FormBuilder.Controls.GroupBy(o => o.GroupId).Select(o => new { Key = o.Key, Controls = o.ToList() });

                    foreach (var questionnaireGroup in questionnaireGroups)
                    {
                        var anyVisible = false;

                        foreach (var control in questionnaireGroup.Controls)
                        {
                            if (ControlVisibility[control.BindingControlId]) anyVisible = true;
                        }

                        ControlVisibility[questionnaireGroup.Key.ToString()] = anyVisible;
                    }
                }

                // Covers top-level controls plus the inner controls of container controls; Union
                // drops duplicates.
                if (FormBuilder.Controls != null)
                foreach (var control in FormBuilder.Controls.Union(FormBuilder.Controls.Where(o => o.InnerControls != null).SelectMany(o => o.InnerControls)))
                {
                    // "ConsultationDate" as a minimum stops the picker before the consultation
                    // date, or before now when there is no consultation; only views that are
                    // DynamicDatePicker are changed.
                    if (control.MinValue != null && control.MinValue.ToString() == "ConsultationDate")
                    {
                        var minDate = DateTime.Now;
                        if (consultation != null) minDate = consultation.ConsultationDate;

                        if (FormBuilder.ViewControls.ContainsKey(control.BindingControlId))
                        {
                            if (FormBuilder.ViewControls[control.BindingControlId] is DynamicDatePicker dynamicDatePicker) dynamicDatePicker.Datepicker.MinDate = minDate;
                        }
                    }

                    // Same rule as the minimum, applied as an upper limit.
                    if (control.MaxValue != null && control.MaxValue.ToString() == "ConsultationDate")
                    {
                        var maxDate = DateTime.Now;
                        if (consultation != null) maxDate = consultation.ConsultationDate;

                        if (FormBuilder.ViewControls.ContainsKey(control.BindingControlId))
                        {
                            if (FormBuilder.ViewControls[control.BindingControlId] is DynamicDatePicker dynamicDatePicker) dynamicDatePicker.Datepicker.MaxDate = maxDate;
                        }
                    }
                }
            }

            // Runs on every call, whether or not the form was rebuilt.
            await CustomValueChangesOnLoad();
            
            AllFormValues = new ObservableDictionary<string, object>();

            var shell = (ShellMasterDetailContainer)_shell;

            // Each menu item with a registered NavigationPage whose current page is bound to a
            // builder page model contributes its values; a later page overwrites an earlier one
            // with the same key.
            foreach (var item in ((MainMasterPageModel)shell._menuPage.BindingContext).Items)
            {
                if (shell.Pages.ContainsKey(item.Identifier))
                {
                    var navPage = shell.Pages[item.Identifier] as NavigationPage;

                    if (navPage?.CurrentPage != null && navPage.CurrentPage.BindingContext is IBuilderPageModel questionnaireBuilderPageModel)
                    {
                        foreach (var controlValue in questionnaireBuilderPageModel.ControlValues)
                        {
                            // Fixed ids such as project and workflow are skipped, so only real
                            // form answers are gathered.
                            if (!FixedControlIds.AllFixedControlBindingIds.Contains(controlValue.Key)) AllFormValues[controlValue.Key] = controlValue.Value;
                        }
                    }
                }
            }

            
            // Only controls whose "moreThan" setting equals "fromformfield", ignoring case, get a
            // minimum here, after AllFormValues has been filled.
            var minMaxDateControls = TorretecControls.Where(k => k.CustomSettings!= null && k.CustomSettings.ContainsKey("moreThan"));
            foreach (var control in minMaxDateControls)
            {
              
                if ((control.CustomSettings["moreThan"]?.ToLower() == "fromformfield"))
                {
                    await SetDatePickerMinValue(control);

                }
            }

            // Font loading runs on the thread pool and is awaited before the loading flags are
            // cleared.
            await Task.Run(async () =>
            {
                
                LoadDynamicFonts();
            });
            // Both flags are cleared on either path, and the loading text returns to its default.
            DataLoading = false;
            MasterLoading = false;
            LoadingText = "Loading...";
        }

        // Hooks for per-project value changes after load and for fonts shipped with the project
        // settings; this app's projects define neither, so both leave the form as loaded.
        private Task CustomValueChangesOnLoad() => Task.CompletedTask;

        private void LoadDynamicFonts()
        {
        }
    }
}
