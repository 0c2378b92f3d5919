/*
 * Validates a questionnaire before saving and saves it through a command. GetMissingRequiredFields
 * awaits MapValues first. It then checks per-control required values and checkbox groups against
 * ControlValues and ControlVisibility, writing messages into ControlValidationMessages and showing
 * or hiding group labels. Next it merges the form builder's own error and required-field lists
 * and, only when nothing is missing, runs CustomValidations. AddNewItemCommand runs an optional
 * project-specific step, maps values, validates, calls ReverseInit and then navigates by device
 * idiom. For the other three form ids, CustomBELVERELFormSave adds a linked test-result answer
 * group for the consultation and queues a sync action when none exists for the computed day.
 */
using CYVOVAN.Core.Models;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Models;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;
using Plugin.FilePicker.Abstractions;
using Plugin.Media.Abstractions;
using Repository.Interfaces;
using Repository.Models.ViewModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using DorveLor.Core.Navigation.Containers;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshMvvm.FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        /// <summary>
        /// Returns the controls that block saving; how entries are split between the result and
        /// MissingCompulsoryFields depends on AllowSaveWithoutAllCompulsory. It also changes shared
        /// page state as a side effect: validation messages and group label visibility are updated,
        /// so callers see refreshed messages even if they ignore the returned list.
        /// </summary>
        public async Task<List<TorretecControl>> GetMissingRequiredFields()
        {
            // Awaited before anything else so that every lookup into ControlValues below runs
            // after mapping has finished.
            await MapValues(true, false);
            // Reset on every call so entries from an earlier run do not carry over; it is only
            // refilled in the AllowSaveWithoutAllCompulsory branch.
            MissingCompulsoryFields = new List<TorretecControl>();
            List<TorretecControl> missingFields = new List<TorretecControl>();
            // A custom required value is checked only when its control has an entry in
            // ControlVisibility marked true; hidden controls keep whatever message they already
            // had.
            foreach (var customRequiresValue in QuestionnaireGroup.CustomRequiresValues)
            {
                if (ControlVisibility.ContainsKey(customRequiresValue.ControlId.ToString()) &&
                    ControlVisibility[customRequiresValue.ControlId.ToString()])
                {
                    bool valid = true;
                    string validationError = string.IsNullOrEmpty(customRequiresValue.RequiresValueMessage)
                        ? $"Field is required"
                        : customRequiresValue.RequiresValueMessage;
                    // A control with no entry in ControlValues fails outright.
                    if (!ControlValues.ContainsKey(customRequiresValue.ControlId.ToString()))
                        valid = false;
                    else
                    {
                        // Boolean requirements compare as nullable bools, so a stored null fails
                        // either a true or a false requirement; other requirements compare
                        // ToString output, e.g. RequiresValue 5 against a stored string "5" gives
                        // "5" == "5" and passes.
                        if (customRequiresValue.RequiresValue is bool boolRequiresValue)
                        {
                            if ((bool?) ControlValues[customRequiresValue.ControlId.ToString()] !=
                                boolRequiresValue)
                                valid = false;
                        }
                        else if (ControlValues[customRequiresValue.ControlId.ToString()]?.ToString() !=
                                 customRequiresValue.RequiresValue?.ToString())
                            valid = false;
                    }

                    // Passing sets an existing message to null rather than removing the key;
                    // failing overwrites an existing message or adds a new key.
                    if (valid)
                    {
                        if (ControlValidationMessages.ContainsKey(customRequiresValue.ControlId.ToString()))
                            ControlValidationMessages[customRequiresValue.ControlId.ToString()] = null;
                    }
                    else
                    {
                        if (ControlValidationMessages.ContainsKey(customRequiresValue.ControlId.ToString()))
                            ControlValidationMessages[customRequiresValue.ControlId.ToString()] = validationError;
                        else
                            ControlValidationMessages.Add(customRequiresValue.ControlId.ToString(), validationError);
                    }
                }
            }

            try
            {
                // A checkbox group passes when at least one of its controls has entries in both
                // dictionaries and holds a boxed true; only true.Equals(value) counts, so a stored
                // string "True" does not satisfy it.
                foreach (KeyValuePair<string, QuestionnaireGroup.CustomCheckBoxGroupRequiresValueModel> chkBx in QuestionnaireGroup
                    .CustomCheckBoxGroupRequiresValue)
                {
                    var controls = chkBx.Value;
                    bool
                        isValid = false; //create bool for isValid, default is false, if one checkbox is checked, change to true
                    string validationError = string.IsNullOrEmpty(controls.RequiresValueMessage)
                        ? $"Selection is required"
                        : controls.RequiresValueMessage;
                    foreach (Guid c in controls
                        .ControlIds) //loop through controls from custom requires value, check if any is checked
                    {
                        // The key is checked in both ControlVisibility and ControlValues, so a
                        // visible control with no stored value or a null value counts as unchecked.
                        if (ControlVisibility.ContainsKey(c.ToString()) && ControlValues.ContainsKey(c.ToString()))
                        {
                            var value = ControlValues[c.ToString()];
                            if (true.Equals(value))
                            {
                                isValid = true;
                                break;
                            }
                        }
                    }

                    // A satisfied group hides its label control and an unsatisfied one shows it,
                    // but only if the label id already has a ControlVisibility entry.
                    if (isValid)
                    {
                        //the below code is like this in case IsCheckboxGroup label is not visible
                        if (controls.LabeControlId != null && ControlVisibility.ContainsKey(controls.LabeControlId?.ToString()))
                            ControlVisibility[controls.LabeControlId?.ToString()] = false;
                    }
                    else
                    {
                        if (controls.LabeControlId != null && ControlVisibility.ContainsKey(controls.LabeControlId?.ToString()))
                            ControlVisibility[controls.LabeControlId?.ToString()] = true;
                        // The entry reported for a failed group is the first control whose parent
                        // is the group label and whose type id is 8, not the checkboxes
                        // themselves; if none matches, the group adds nothing to missingFields,
                        // though its label still becomes visible.
                        var lblControl = TorretecControls.Where(c =>
                                c.ParentControlId == controls.LabeControlId && c.FormBuilderControlTypeId == 8)
                            .FirstOrDefault();

                        if (lblControl != null)
                            missingFields.Add(lblControl);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Form builder validation errors always enter missingFields; compulsory fields leave
            // out Label and LabelButton controls.
            missingFields.AddRange(FormBuilder.GetValidationErrorFields(true));
            var compulsoryFields = FormBuilder.GetMissingRequiredFields(true).Where(o =>
                o.FormBuilderControlTypeId != (int) FormBuilderControlType.Label &&
                o.FormBuilderControlTypeId != (int) FormBuilderControlType.LabelButton);
            // When saving without all compulsory fields is not allowed, compulsory fields join the
            // blocking list.
            if (!ProjectSpecificSettings.AllowSaveWithoutAllCompulsory)
            {
                missingFields.AddRange(compulsoryFields);
            }
            else
            {
                // Otherwise compulsory fields go only to MissingCompulsoryFields, together with
                // blocking entries whose types are not in the listed label, media, signature and
                // checkbox-group types.
                this.MissingCompulsoryFields = compulsoryFields.ToList();
                // This reads missingFields before the filter below reassigns it; for example, a
                // Multiline field with a validation error is copied here and then dropped from the
                // returned list, so it is reported but does not block.
                this.MissingCompulsoryFields.AddRange(missingFields.Where(c =>
                        c.FormBuilderControlTypeId != (int) FormBuilderControlType.Label &&
                        c.FormBuilderControlTypeId != (int) FormBuilderControlType.LabelButton &&
                        c.FormBuilderControlTypeId != (int) FormBuilderControlType.Signature &&
                        c.FormBuilderControlTypeId != (int) FormBuilderControlType.Image &&
                        c.FormBuilderControlTypeId != (int) FormBuilderControlType.Video &&
                        c.FormBuilderControlTypeId != (int) FormBuilderControlType.File &&
                        c.FormBuilderControlTypeId != (int) FormBuilderControlType.CheckboxGroup)
                    .ToList());
                missingFields = missingFields.Where(c =>
                        c.FormBuilderControlTypeId != (int) FormBuilderControlType.Label &&
                        c.FormBuilderControlTypeId != (int) FormBuilderControlType.LabelButton &&
                        c.FormBuilderControlTypeId != (int) FormBuilderControlType.Multiline)
                    .ToList();
            }

            //custom validations
            if (missingFields.Count == 0)
            {
                // Custom validations run only when nothing else is missing. Each one is invoked
                // with null and awaited in turn; a false result adds
                // FormBuilder.Controls.FirstOrDefault() so the returned list is no longer empty.
                if (CustomValidations != null)
                {
                    MasterLoading = true;
                    LoadingText = "Validating...";
                    foreach (KeyValuePair<string, Func<object, Task<bool>>> custom in CustomValidations)
                    {
                        bool valid = await custom.Value.Invoke(null);
                        if (!valid)
                            missingFields.Add(FormBuilder.Controls.FirstOrDefault());
                    }
                }
            }

            return missingFields;
        }

        /// <summary>
        /// Runs the required-field and custom validations, which refresh MissingCompulsoryFields.
        /// </summary>
        private Task ValidateInput() => GetMissingRequiredFields();

        /// <summary>
        /// The command is created once and cached in _newItem; its CanExecute reads
        /// IsButtonsEnabled.
        /// </summary>
        public ICommand AddNewItemCommand
        {
            get
            {
                if (_newItem == null)
                    _newItem = new Command(async a =>
                    {
                        #region CustomProjectSavingBlock

                        // For this one project id the extra save step runs first, before the
                        // empty-answer check below.
                        if (App.SelectedProjectId == Guid.Parse("ff0da93d-9206-4b43-ac8f-4fcfa24cec2a"))
                            await CustomBELVERELFormSave();

                        #endregion

                        ((QuestionnaireGroupAnswer) CurrentItem).ServerCreated = false;
                        MasterLoading = true;
                        // An existing LoadingText is kept; "Saving..." is only the fallback.
                        if (string.IsNullOrEmpty(LoadingText))
                            LoadingText = "Saving...";
                        // A form with no answers clears MasterLoading and returns here with
                        // nothing saved.
                        if (((QuestionnaireGroupAnswer) CurrentItem).QuestionnaireItemPropertyItemAnswers.Count <= 0)
                        {
                            MasterLoading = false;
                            return;
                        }
                        // Values are mapped with false before validation, which maps again with
                        // (true, false) inside GetMissingRequiredFields.
                        await MapValues(false);

                        await ValidateInput();

                        base.ReverseInit(null);

                        // Navigation depends on the lower-cased idiom name. On a phone this page
                        // model is popped; on a tablet the root is replaced by a new
                        // HomeRootContainer initialised with "RootHomePageModel"; any other idiom
                        // stays on the page.
                        if (Device.Idiom.ToString().ToLower() == "phone")
                            await CoreMethods.PopPageModel();
                        else if (Device.Idiom.ToString().ToLower() == "tablet")
                            CoreMethods.SwitchOutRootNavigation(new HomeRootContainer().Init("RootHomePageModel"));
                    }, s => IsButtonsEnabled);
                return _newItem;
            }
        }

        /// <summary>
        /// Runs the same project check and extra save step as the command, as a separate task.
        /// </summary>
        private async Task CustomProjectSaving()
        {
            if (App.SelectedProjectId == Guid.Parse("ff0da93d-9206-4b43-ac8f-4fcfa24cec2a"))
                await CustomBELVERELFormSave();
        }

        /// <summary>
        /// Acts only for the three form ids listed; any other form returns without database access.
        /// It maps the form to a day id, then checks whether the consultation already has a
        /// test-result answer whose day control holds that id, and if not, inserts one plus a sync
        /// action.
        /// </summary>
        private async Task CustomBELVERELFormSave()
        {
            Guid baselineForm = Guid.Parse("b29084f2-7369-45ae-b53d-3cc59f860830");
            Guid dischargeForm = Guid.Parse("a66fe9fa-62ab-4d01-90fc-4a018eb6d963");
            Guid clinicalForm = Guid.Parse("6becd770-6c4a-4fa4-840f-07db7697a878");
            List<Guid> formsToAddTestResults = new List<Guid>() {baselineForm, dischargeForm, clinicalForm};

            // If Baseline form or Discharge form, determine appropriate day and link test results form, but only if there isn't already one for the day

            if (formsToAddTestResults.Contains(QuestionnaireGroup.Id))
            {
                // currentDay keeps this initial value when no day can be determined, and that
                // value is then used for both the duplicate check and the new answer.
                Guid currentDay = Guid.Empty;
                if (QuestionnaireGroup.Id == baselineForm)
                    currentDay = Guid.Parse("4af205a0-9340-4cce-a474-f70212feb391"); // Day 0
                else if (QuestionnaireGroup.Id == dischargeForm)
                    currentDay = Guid.Parse("26d150ee-05e5-4d88-a03d-5af60660e0db"); // Day 1
                else if (QuestionnaireGroup.Id == clinicalForm)
                {
                    // For the clinical form the day comes from the answer to the day control,
                    // found by the same id in the answers and in TorretecControls. The answer's
                    // GuidValue is matched to a lookup entry by parsing each lookup Id as a Guid.
                    var clinicalFormDay = ((QuestionnaireGroupAnswer) CurrentItem).QuestionnaireItemPropertyItemAnswers
                        .Where(o => o.QuestionnaireItemPropertyItemId == Guid.Parse("4d13df9a-4f2a-4963-898d-59d4a53fa4af"))
                        .FirstOrDefault();
                    if (clinicalFormDay != null && clinicalFormDay.GuidValue != null)
                    {
                        Guid clinicalFormDayValue = clinicalFormDay.GuidValue.Value;
                        var clinicalFormDayControl = TorretecControls.FirstOrDefault(o =>
                            o.ControlId == Guid.Parse("4d13df9a-4f2a-4963-898d-59d4a53fa4af")); // Form's clinical form day control
                        var clinicalFormDayValueFriendly = clinicalFormDayControl.ControlLookups.FirstOrDefault(o =>
                            Guid.Parse(o.Id) ==
                            clinicalFormDayValue); // The value of clinical form day, from the control lookups

                        // Only the first six characters of the display text, trimmed, pick the
                        // day: "Day 10 visit" gives "Day 10", and "Day 2 visit" gives "Day 2 "
                        // trimmed to "Day 2". Text that matches no case leaves currentDay
                        // unchanged.
                        string dayText = clinicalFormDayValueFriendly.DisplayText;
                        switch (dayText.Substring(0, Math.Min(6, dayText.Length)).Trim())
                        {
                            case "Day 2":
                                currentDay = Guid.Parse("6395a2e5-9142-477f-be24-a7e6a6e6226c");
                                break;
                            case "Day 5":
                                currentDay = Guid.Parse("9bc7498f-2da1-4765-9c98-19752c588445");
                                break;
                            case "Day 10":
                                currentDay = Guid.Parse("9f033afb-1911-4ac0-b1c3-6e14f8762aba");
                                break;
                            case "Day 14":
                                currentDay = Guid.Parse("bc875648-3bf0-4b96-a5f2-2d72300e39da");
                                break;
                            case "Day 28":
                                currentDay = Guid.Parse("784257d3-b21f-4108-a03a-6ccce4ce684e");
                                break;
                        }
                    }
                }

                Guid testResultFormId = Guid.Parse("606b68ee-f567-4144-b603-fd4d21b6031e");
                Guid testResultFormDayControlId = Guid.Parse("36ba0a0e-ceab-436a-9f52-4b9fbc7f2214");

                // Existing test-result groups are found by ConsultationId first; their answers are
                // then searched for the day control holding currentDay, and that second query runs
                // only when at least one group exists.
                var testResultForms = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o =>
                        o.ConsultationId == ConsultationId && o.QuestionnaireGroupId == testResultFormId)
                    .ToListAsync();
                var testResultGroupIds = testResultForms.Select(o => o.Id).ToList();
                //If test result form exists for the patient - check day value - continue only if not exists
                bool alreadyHasTestResult = false;
                if (testResultGroupIds.Count > 0)
                    alreadyHasTestResult = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(o =>
                        testResultGroupIds.Contains(o.QuestionnaireGroupAnswerId) &&
                        o.QuestionnaireItemPropertyItemId == testResultFormDayControlId && o.GuidValue == currentDay).CountAsync()>0;

                if (!alreadyHasTestResult)
                {
                    // The new group's Datestamp copies the latest answer Datestamp on the current
                    // form, falling back to DateTime.Now when the form has no answers.
                    var latestDatestamp = ((QuestionnaireGroupAnswer) CurrentItem).QuestionnaireItemPropertyItemAnswers
                        .OrderByDescending(o => o.Datestamp)
                        .FirstOrDefault()?.Datestamp;
                    Guid newGroupId = Guid.NewGuid();
                    // The new group carries a single answer for the day control, storing the day
                    // both as GuidValue and as its string form, and is marked ServerCreated false.
                    var groupAnswer = new QuestionnaireGroupAnswer()
                    {
                        Id = newGroupId,
                        ChangedBy = _cred.UserId.ToString(),
                        Datestamp = latestDatestamp ?? DateTime.Now,
                        QuestionnaireGroupId = testResultFormId,
                        ConsultationId = this.ConsultationId,
                        QuestionnaireItemPropertyItemAnswers = new List<QuestionnaireItemPropertyItemAnswer>
                        {
                            new QuestionnaireItemPropertyItemAnswer()
                            {
                                Id = Guid.NewGuid(),
                                GuidValue = currentDay,
                                StringValue = currentDay.ToString(),
                                ChangedBy = _cred.UserId.ToString(),
                                Datestamp = DateTime.Now,
                                QuestionnaireGroupAnswerId = newGroupId,
                                QuestionnaireItemPropertyItemId = testResultFormDayControlId
                            }
                        },
                        ServerCreated = false
                    };
                    // The group and its child answer are written together; the SyncAction then
                    // records the insert with AffectedId set to the test-result form id rather
                    // than the new group id. ExtraData holds a JSON tuple of ConsultationId, the
                    // new group id and null.
                    await _repo.InsertOrUpdateWithChildrenAsync(groupAnswer);

                    await _repo.Insert(new SyncAction(typeof(QuestionnaireGroupAnswer))
                    {
                        AffectedId = testResultFormId,
                        ExtraData = JsonConvert.SerializeObject(new Tuple<Guid?, Guid?, Guid?>(this.ConsultationId,
                            newGroupId, null)),
                        FromBroker = false
                    });
                }
            }
        }
    }
}
