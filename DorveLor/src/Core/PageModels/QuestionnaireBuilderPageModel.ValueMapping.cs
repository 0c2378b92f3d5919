/*
 * Fills and locks questionnaire controls from answers already saved for the same consultation, and
 * moves values between the page's control-value dictionary and the current group answer.
 * PrepopulateRelatedFields reads each property item's "customRelatedQuestions" JSON setting, then
 * works in three steps. It disables the item's control when a referenced answer exists. It copies
 * a related answer into the item's own value when none exists. It sets one linked control from the
 * highest-sequence answered related item. MapValues makes sure a group answer exists and hands the
 * mapping to it, with the change handlers detached while values are only being read.
 */
using FreshMvvm;
using Torretec.Common.FormBuilder.Controls;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Formbuiler;
using Torretec.Common.Formbuiler.Controls;
using Torretec.Common.PushNotifications;
using Torretec.Common.Sync;
using Newtonsoft.Json;
using Repository.Interfaces;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using System.Diagnostics;
using PropertyChanged;
using CYVOVAN.Core.Models.Mobile;
using Repository.Models;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        /// <summary>
        /// Any exception, whether from the database read, the JSON parsing or one item, ends
        /// processing of every remaining item, and is logged to App Center rather than passed to
        /// the caller.
        /// </summary>
        private async Task PrepopulateRelatedFields()
        {
            try
            {
                // The database is queried only when at least one property item carries the
                // setting, so groups without linked questions cost nothing.
                if (QuestionnaireGroup.QuestionnaireItems.Any(o => o.QuestionnaireItemPropertyItems.Any(i => i.QuestionnaireItemPropertyItemSettings.Any(q => q.Name == "customRelatedQuestions"))))
                {
                    // Answers are loaded for every group in this consultation, not just this one,
                    // so related questions can point at items answered in other questionnaires.
                    var allQuestionnaireGroupAnswers = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(d => d.ConsultationId == ConsultationId);
                    var allAnswers = allQuestionnaireGroupAnswers.SelectMany(d => d.QuestionnaireItemPropertyItemAnswers).ToList();
                    var questionnaireItemPropertyItems = QuestionnaireGroup.QuestionnaireItems.SelectMany(d => d.QuestionnaireItemPropertyItems).Where(d => d.QuestionnaireItemPropertyItemSettings.Any(q => q.Name == "customRelatedQuestions")).ToList();
                    foreach (var questionnaireItemPropertyItem in questionnaireItemPropertyItems)
                    {
                        try
                        {
                            // Only the first such setting with a non-empty value is used; an item
                            // whose settings are all empty is skipped.
                            var customRelatedQuestionsSetting = (questionnaireItemPropertyItem.QuestionnaireItemPropertyItemSettings.FirstOrDefault(q => q.Name == "customRelatedQuestions" && !string.IsNullOrEmpty(q.Value)));
                            if (customRelatedQuestionsSetting != null)
                            {
                                var linkedAnswersModel = JsonConvert.DeserializeObject<LinkedAnswersModel>(customRelatedQuestionsSetting.Value);
                                // Only the first referenced item counts; if the list is missing or
                                // empty, qipi is null and no answer matches it.
                                var qipi = linkedAnswersModel?.ReferencedQuestionnaireItemPropertyItems?.FirstOrDefault()?.Id;
                                var allRelatedAnswers = allAnswers.Where(d => d.QuestionnaireItemPropertyItemId == qipi).ToList();
                                bool hasRelatedAnswers = false;
                                if (allRelatedAnswers != null)
                                {
                                    // An answer counts only when its bit is true or its string is
                                    // non-empty, so a stored false or blank does not lock the
                                    // control.
                                    hasRelatedAnswers = allRelatedAnswers.Any(d => d.BitValue == true || !string.IsNullOrEmpty(d.StringValue));
                                }

                                // A referenced answer makes this control read-only; the disabling
                                // is posted to the main thread because this method may run off it
                                // after the awaited database call.
                                if (hasRelatedAnswers && FormBuilder.ViewControls.ContainsKey(questionnaireItemPropertyItem.Id.ToString()))
                                {
                                    // The same control is cast both ways, so at most one of these
                                    // two disables runs, and other control types stay enabled.
                                    DynamicCheckbox s = FormBuilder.ViewControls[questionnaireItemPropertyItem.Id.ToString()] as DynamicCheckbox;
                                    if (s != null) { MainThread.BeginInvokeOnMainThread(() => { s.IsEnabled = false; }); }

                                    DynamicEditor e = FormBuilder.ViewControls[questionnaireItemPropertyItem.Id.ToString()] as DynamicEditor;
                                    if (e != null) { MainThread.BeginInvokeOnMainThread(() => { e.IsEnabled = false; }); }
                                }

                                // Prefilling happens only when the referenced item is unanswered,
                                // and the related items are tried in ascending Sequence. For
                                // example, if the items at Sequence 1 and 2 hold "x" and true, the
                                // value becomes "x" and the loop stops.
                                if (ControlValues.ContainsKey(questionnaireItemPropertyItem.Id.ToString()))
                                {
                                    // go through related items to see if contain answer (should only be 1 per control)
                                    var linkedItems = linkedAnswersModel.RelatedQuestionnaireItemPropertyItems.OrderBy(d => d.Sequence);
                                    foreach (var settingToCheck in linkedItems)
                                    {
                                        // for any new unanswered questions, pre-populate answer
                                        if (!hasRelatedAnswers)
                                        {
                                            // Only the first stored answer for a related item is
                                            // examined, even when several groups answered it.
                                            var answer = allAnswers.FirstOrDefault(d => d.QuestionnaireItemPropertyItemId == settingToCheck.Id);
                                            if (answer != null)
                                            {
                                                // A bit answer wins over a string answer on the same
                                                // record, and the value is stored as bool or string
                                                // to match the control type.
                                                if (answer.BitValue == true || !string.IsNullOrEmpty(answer.StringValue))
                                                {
                                                    if (answer.BitValue == true)
                                                    {
                                                        ControlValues[questionnaireItemPropertyItem.Id.ToString()] = answer.BitValue;
                                                        break;
                                                    }
                                                    else if (!string.IsNullOrEmpty(answer.StringValue))
                                                    {
                                                        ControlValues[questionnaireItemPropertyItem.Id.ToString()] = answer.StringValue;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }


                                // Unlike the prefill above, this step runs whether or not the
                                // referenced item has an answer.
                                var conditionalAnswers = allAnswers.Where(d => linkedAnswersModel.RelatedQuestionnaireItemPropertyItems.Any(s => s.Id == d.QuestionnaireItemPropertyItemId)).ToList();

                                // should only be 1 if filters are correctly used in creating questions
                                var riskFactor = -1.00;
                                // Answers are visited from highest to lowest Sequence of their
                                // related item, so the highest-sequence answer is applied first.
                                // For example, answers at Sequence 1 and 3 apply the one at 3.
                                foreach (var a in conditionalAnswers.OrderByDescending(j => linkedAnswersModel.RelatedQuestionnaireItemPropertyItems.FirstOrDefault(s => s.Id == j.QuestionnaireItemPropertyItemId)?.Sequence))
                                {
                                    if (a.BitValue == true)
                                    {
                                        // The Sequence of the matching related item is the only
                                        // value taken here; a missing item or a Sequence below or
                                        // equal to -1 skips the answer.
                                        riskFactor = linkedAnswersModel.RelatedQuestionnaireItemPropertyItems.FirstOrDefault(s => s.Id == a.QuestionnaireItemPropertyItemId)?.Sequence ?? -1.00;
                                        if (riskFactor > -1)
                                        {
                                            // Answers whose related item has no LinkedId, or whose
                                            // linked control is not on this page, are passed over.
                                            // The next lower sequence is then tried, so with
                                            // Sequence 3 unlinked and Sequence 1 linked, the
                                            // Sequence 1 control is set.
                                            var linkedControlId = linkedAnswersModel.RelatedQuestionnaireItemPropertyItems.FirstOrDefault(s => s.Id == a.QuestionnaireItemPropertyItemId)?.LinkedId ?? Guid.Empty;
                                            if (linkedControlId != Guid.Empty)
                                            {
                                                if (ControlValues.ContainsKey(linkedControlId.ToString()))
                                                {
                                                    ControlValues[linkedControlId.ToString()] = true;
                                                    break; // set one only
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(a.StringValue))
                                    {
                                        // String answers follow the same sequence rule as bit
                                        // answers, but copy their text into the linked control
                                        // instead of true.
                                        riskFactor = linkedAnswersModel.RelatedQuestionnaireItemPropertyItems.FirstOrDefault(s => s.Id == a.QuestionnaireItemPropertyItemId)?.Sequence ?? -1.00;
                                        if (riskFactor > -1)
                                        {
                                            var linkedControlId = linkedAnswersModel.RelatedQuestionnaireItemPropertyItems.FirstOrDefault(s => s.Id == a.QuestionnaireItemPropertyItemId)?.LinkedId ?? Guid.Empty;
                                            if (linkedControlId != Guid.Empty)
                                            {
                                                if (ControlValues.ContainsKey(linkedControlId.ToString()))
                                                {
                                                    ControlValues[linkedControlId.ToString()] = a.StringValue;
                                                    break; // set one only
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rethrowing hands the error to the outer handler, which logs it and
                            // leaves the rest of the items unprocessed.
                            throw ex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The crash report carries the group and project ids; QuestionnaireGroup may be
                // null here, giving a null entry.
                var errorData = new Dictionary<string, string>();
                errorData.Add("QuestionnaireGroupId", QuestionnaireGroup?.Id.ToString());
                errorData.Add("ProjectId", App.SelectedProjectId.ToString());
                Crashes.TrackError(ex, errorData);
            }
        }
        /// <summary>
        /// When setValues is false, values are read into the controls, and the control-change
        /// handlers are detached so those writes do not fire them. With setValues true the handlers
        /// stay attached.
        /// </summary>
        public async Task MapValues(bool setValues = false, bool saveDocuments = false)
        {
            if (!setValues)
            {
                this.ControlValues.PropertyChanged -= ControlValues_PropertyChanged;
                this.ControlValues.PropertyChanged -= FormBuilder.ControlValues_PropertyChanged;
            }
            try
            {
                if (CurrentItem == null)
                {
                    // A new answer reuses QuestionnaireGroupAnswerId when given. It is bound to
                    // the selected person for a patient questionnaire and to the consultation
                    // otherwise, never to both.
                    CurrentItem = new QuestionnaireGroupAnswer { Id = QuestionnaireGroupAnswerId ?? Guid.NewGuid(), ChangedBy = _cred.UserId.ToString(), Datestamp = DateTime.Now, QuestionnaireGroupId = QuestionnaireGroupId, ConsultationId = IsPatientQuestionnaire ? null : ConsultationId, PartyId = IsPatientQuestionnaire ? _patientCreds.SelectedPersonId : (Guid?)null, QuestionnaireItemPropertyItemAnswers = new List<CYVOVAN.Core.Models.Mobile.QuestionnaireItemPropertyItemAnswer>(), ServerCreated = false }; 
                }

                try
                {
                    // The answer object does the mapping, and its single bool result sets both
                    // IsReadOnly and ReloadPending.
                    IsReadOnly = ReloadPending = (await ((QuestionnaireGroupAnswer)CurrentItem).MapValues(this, _repo, _cred, _patientCreds.SelectedPersonId, IsPatientQuestionnaire, setValues, saveDocuments));
                }
                catch (Exception ex)
                {
                    // Stops in the debugger when one is attached, then rethrows with the original
                    // stack.
                    System.Diagnostics.Debugger.Break();
                    throw;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block re-attaches the handlers even when mapping throws, so the page
                // does not stay deaf to later edits.
                if (!setValues)
                {
                    this.ControlValues.PropertyChanged += ControlValues_PropertyChanged;
                    this.ControlValues.PropertyChanged += FormBuilder.ControlValues_PropertyChanged;
                    // Visibility of dependent controls is recomputed once here, since the handlers
                    // that would normally update it were detached during the mapping.
                    FormBuilder.ResetVisDependents(FormBuilder.Controls);
                }
            }
        }
    }
}
