/*
 * Converts the group's questionnaire items into form-builder controls. CreateControl maps one
 * QuestionnaireItem to a TorretecControl and takes its id, visibility dependants and custom
 * settings from the item's first property item. It uses the group's Name, patientControls and
 * permissions. An item whose class name contains "group-button" becomes a Button with one action.
 * That action calls named functions in the form context, chosen by the first property item's
 * dependant question values. Every other item becomes a Label with no actions. GetChildren returns
 * the item's property items, leaving out those whose ids are in idsToExclude, ordered by Sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torretec.Common.FormBuilder.Models;
using Newtonsoft.Json;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Represents a grouping of questionnaires. These items container info about the containing Questionnaires.
    /// </summary>
    public partial class QuestionnaireGroup : IGuidPrimaryKey, ISyncTable
    {
        #region Helpers

        /// <summary>
        /// Creates a TorretecControl from the specified QuestionnaireItem.
        /// </summary>
        /// <param name="q">The specified QuestionnaireItem.</param>
        /// <returns>The converted TorretecControl.</returns>
        private TorretecControl CreateControl(QuestionnaireItem q)
        {
            // The item must have at least one property item, or First() throws. ToDictionary
            // throws if two settings share a name. For example, a group Name of "Patient Intake"
            // gives the FormIdentifier "PatientIntakeForm".
            var control = new TorretecControl
            {
                ControlId = q.QuestionnaireItemPropertyItems.First().Id,
                ControlType = q.ClassName.Contains("group-button") ? TorretecControlType.Button : TorretecControlType.Label,
                CustomSettings = q.QuestionnaireItemPropertyItems.FirstOrDefault()?.QuestionnaireItemPropertyItemSettings.ToDictionary(o => o.Name, i => i.Value),
                Text = q.Name,
                FormIdentifier = $"{Name.Replace(" ", "")}Form",
                ClassName = q.ClassName,
                ControlVisibilityDependents = GetControlVisibilityDependants(q.QuestionnaireItemPropertyItems.First(), patientControls, permissions),
                Actions = q.ClassName.Contains("group-button") ? new List<Func<TorretecControl, Torretec.Common.FormBuilder.Interfaces.ITorretecFormBuilderContext, bool>>() { (control, context) =>
                {

                    // Only the first matching dependant value in this chain runs; later branches
                    // are skipped. A null QuestionnaireDependants makes the test null, which is
                    // not equal to true, so that branch does not run.
                    if (q.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p=>p.QuestionValue == "ConvertScreeningToConsultation") == true)
                    {
                        // Both this value and RequestVirtualConsultation call the same context
                        // function. If the context does not register the key, nothing happens and
                        // no error is raised.
                        if (context.ContextFunctions.ContainsKey("RequestVirtualConsultation"))
                            context.ContextFunctions["RequestVirtualConsultation"](null);
                    }
                    else if (q.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p=>p.QuestionValue == "RequestVirtualConsultation") == true)
                    {
                        // The dependant list is searched again for each branch.
                        if (context.ContextFunctions.ContainsKey("RequestVirtualConsultation"))
                            context.ContextFunctions["RequestVirtualConsultation"](null);
                    }
                    else if (q.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p=>p.QuestionValue == "CloseConsultation") == true)
                    {
                        // Calls the context function only when it is registered, the same as every
                        // other branch.
                        if (context.ContextFunctions.ContainsKey("CloseConsultation"))
                            context.ContextFunctions["CloseConsultation"](null);
                    }
                    else if (q.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p=>p.QuestionValue == "CompleteConsultation") == true)
                    {
                        // This runs in the foreground; CompleteConsultationBackground below is a
                        // separate value with its own function.
                        if (context.ContextFunctions.ContainsKey("CompleteConsultation"))
                            context.ContextFunctions["CompleteConsultation"](null);
                    }
                    else if (q.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p=>p.QuestionValue == "ConvertToPatient") == true)
                    {
                        // The dependant value ConvertToPatient calls the context function
                        // ConvertToPatientNav, which has a different name.
                        if (context.ContextFunctions.ContainsKey("ConvertToPatientNav"))
                            context.ContextFunctions["ConvertToPatientNav"](null);
                    }
                    else if (q.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p=>p.QuestionValue == "NavPatientHome") == true)
                    {
                        // Like the other branches, the function is called with null as its
                        // argument.
                        if (context.ContextFunctions.ContainsKey("NavPatientHome"))
                            context.ContextFunctions["NavPatientHome"](null);
                    }
                    else if (q.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p=>p.QuestionValue == "OpenNextQuestionnaire") == true)
                    {
                        // Calls OpenNextQuestionnaire when the item's dependant asks for it.
                        if (context.ContextFunctions.ContainsKey("OpenNextQuestionnaire"))
                            context.ContextFunctions["OpenNextQuestionnaire"](null);
                    }
                    else if (q.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p=>p.QuestionValue == "CompleteConsultationBackground") == true)
                    {
                        // Uses its own context key, separate from CompleteConsultation.
                        if (context.ContextFunctions.ContainsKey("CompleteConsultationBackground"))
                            context.ContextFunctions["CompleteConsultationBackground"](null);
                    }
                    else if (q.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p=>p.QuestionValue == "EmergencyButton") == true)
                    {
                        // This is the last branch. If no value matches, the action goes straight
                        // on to the default actions.
                        if (context.ContextFunctions.ContainsKey("EmergencyButton"))
                            context.ContextFunctions["EmergencyButton"](null);
                    }
                    // Runs after whichever branch matched, or when no branch matched.
                    if (context.ContextFunctions.ContainsKey("DefaultButtonActions"))
                        context.ContextFunctions["DefaultButtonActions"](null);

                    // Searches the settings of every property item, not only the first. Each
                    // matching setting opens the cabinet once, so two matches make two calls.
                    foreach (var item in q.QuestionnaireItemPropertyItems.SelectMany(e => e.QuestionnaireItemPropertyItemSettings).Where(o => o.Name == "openDigitalCabinet"))
                    {
                        // The check is repeated on each pass. If the function is not registered,
                        // matching settings are ignored.
                        if (context.ContextFunctions.ContainsKey("OpenDigitalCabinet"))
                        {
                            // The setting value must be a valid GUID string, or Guid.Parse throws
                            // a FormatException.
                            context.ContextFunctions["OpenDigitalCabinet"](Guid.Parse(item.Value));
                        }
                    }

                    // The action returns true whether or not any context function was called.
                    return true;
                } } : null
            };
            // Label controls are returned with Actions set to null, not an empty list.
            return control;
        }

        /// <summary>
        /// Gets the containing QuestionnaireItems.
        /// </summary>
        /// <param name="item">The specified QuestionnaireItem to get the children from.</param>
        /// <returns>A <see cref="IEnumerable{QuestionnaireItemPropertyItem}"/> containing the items.</returns>
        private IEnumerable<QuestionnaireItemPropertyItem> GetChildren(QuestionnaireItem item) => item.QuestionnaireItemPropertyItems.Where(o => !idsToExclude.Contains(o.Id)).OrderBy(o => o.Sequence);
        #endregion
    }
}
