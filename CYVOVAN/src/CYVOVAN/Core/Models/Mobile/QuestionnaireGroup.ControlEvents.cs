/*
 * Builds form-builder controls for a questionnaire group and supplies the predicates and button
 * handlers that work with them. CreateTorretecControl turns one property item and its parent
 * questionnaire item into a TorretecControl. It reads display and validation options from named
 * settings and passes type, default value, visibility dependants and lookups to `anp`. The small
 * predicates match controls by ControlId, and GetMultiInstanceItems returns the ordered property
 * items for a multi-instance control. The two handlers read action names from questionnaire
 * dependants, call the matching function registered in the context's ContextFunctions, then open
 * any digital cabinets listed in settings, and always return true.
 */
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYVOVAN.Core.Models.Mobile
{
    public partial class QuestionnaireGroup :IGuidPrimaryKey,ISyncTable
    {
        /// <summary>
        /// Maps one property item `n` of questionnaire item `item` to a control, combining its
        /// settings with several members of `anp` and fields of this group such as
        /// ConsultationExamination, patientControls, permissions, _repo and customLookups.
        /// </summary>
        private TorretecControl CreateTorretecControl(QuestionnaireItemPropertyItem n, QuestionnaireItem item)
        {
            // ToDictionary throws ArgumentException if two settings share a Name, so setting names
            // must be unique per property item. Each string option takes the first setting with
            // that exact, case-sensitive name, or null when there is none. The Is... flags depend
            // only on whether the setting exists, so a "readOnly" setting with value "false" still
            // makes the control read-only.
            var control = new TorretecControl
            {
                CustomSettings = n.QuestionnaireItemPropertyItemSettings.ToDictionary(o => o.Name, i => i.Value),
                MinValueMessage = n.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "minValueMessage")?.Value,
                MaxValueMessage = n.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "maxValueMessage")?.Value,
                Pattern = n.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "pattern")?.Value,
                MinValue = n.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "minValue")?.Value,
                MaxValue = n.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "maxValue")?.Value,
                Hint = n.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "hint")?.Value,
                Prefix = n.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "prefix")?.Value,
                Postfix = n.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "postfix")?.Value,
                IsReadonly = n.QuestionnaireItemPropertyItemSettings.Any(o => o.Name == "readOnly"),
                IsDisabled = n.QuestionnaireItemPropertyItemSettings.Any(o => o.Name == "disabled"),
                DisableMaterialLabel = n.QuestionnaireItemPropertyItemSettings.Any(o => o.Name == "disableMaterialLabel"),
                ControlId = n.Id,
                BackgroundColor = n.QuestionnaireItemPropertyItemSettings.FirstOrDefault(q => q.Name == "hexBackgroundColor")?.Value,
                TextColor = n.QuestionnaireItemPropertyItemSettings.FirstOrDefault(q => q.Name == "hexTextColor")?.Value,
                ControlType = anp.GetTorretecControlType(n.TypeId, n.ClassName)
            };

            // For TypeId 7 a null item name becomes an empty string; for every other type a null
            // name stays null.
            control.Text = n.TypeId != 7 ? item.Name : item.Name ?? "";
            // The control type is worked out again from TypeId and ClassName instead of reusing
            // control.ControlType, and together with ConsultationExamination and userId it decides
            // the default value.
            control.DefaultValue = anp.GetDefaultValue(n.DefaultValue, anp.GetTorretecControlType(n.TypeId, n.ClassName), ConsultationExamination, userId);
            control.GroupName = item.GroupName;
            // Spaces are removed, so an `anp` named "Blood Pressure" gives the identifier
            // "BloodPressureForm".
            control.FormIdentifier = anp.Name.Replace(" ", "") + "Form";
            control.ControlVisibilityDependents = anp.GetControlVisibilityDependants(n, patientControls, permissions);
            control.ValueType = GetValueType(n.TypeId);
            control.IsRequired = n.Compulsory;
            control.ClassName = n.ClassName;
            control.LookupSetup = anp.GetLookupSetup(n, _repo, ConsultationExamination.Nested, projectId, selectedUser);
            // Custom controls build their lookups from their own settings; every other type builds
            // them from the property item's QuestionnaireLookupGroup.
            control.ControlLookups = anp.GetTorretecControlType(n.TypeId, n.ClassName) == TorretecControlType.CustomControl ? anp.GetCustomControlLookups(n, n.QuestionnaireItemPropertyItemSettings) : anp.ProcessQuestionnaireLookupGroup(n.QuestionnaireLookupGroup, _repo, customLookups);

            return control;
        }


        /// <summary>
        /// Predicate that matches a control to a requires-value entry by ControlId.
        /// </summary>
        private bool IsRequiresValueControl(TorretecControl o, CustomRequiresValueModel requiresValue)
        {
            return o.ControlId == requiresValue.ControlId;
        }

        /// <summary>
        /// Finds the tuple whose Item1 is the multi-instance control's id and checks whether o's id
        /// is in its Item2 list. First throws InvalidOperationException when no tuple has that id.
        /// </summary>
        private bool IsMultiInstanceControl(TorretecControl o, TorretecControl multiInstanceControl)
        {
            return multiInstannceControls.First(z => z.Item1 == multiInstanceControl.ControlId).Item2.Contains(o.ControlId);
        }

        /// <summary>
        /// Returns the property items whose Id equals the multi-instance control's id, in ascending
        /// Sequence order, so instances keep their configured order.
        /// </summary>
        private IEnumerable<QuestionnaireItemPropertyItem> GetMultiInstanceItems(QuestionnaireItem item, TorretecControl multiInstanceControl)
        {
            return item.QuestionnaireItemPropertyItems.Where(o => o.Id == multiInstanceControl.ControlId).OrderBy(o => o.Sequence);
        }

        /// <summary>
        /// Predicate that matches a control by its id against a formula control id.
        /// </summary>
        private bool IsFormulaControl(TorretecControl o, Guid formulaControlId)
        {
            return o.ControlId == formulaControlId;
        }

        /// <summary>
        /// Predicate that matches a control to a visibility dependant by ControlId.
        /// </summary>
        private bool IsDependantControl(TorretecControl o, ControlVisibilityDependent dependant)
        {
            return o.ControlId == dependant.ControlId;
        }

        /// <summary>
        /// Button handler driven by the `item` field, not the clicked control, which goes unused.
        /// It looks only at the first property item's dependants, and First throws if `item` has no
        /// property items.
        /// </summary>
        private bool ConsultationForm_ButtonClicked(TorretecControl control, ITorretecFormBuilderContext context)
        {
            // Only the first action in this chain that matches runs. For example, dependants
            // holding both "CloseConsultation" and "NavPatientHome" call only CloseConsultation.
            // If the dependants list is null, `== true` makes every branch false.
            if (item.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p => p.QuestionValue == "ConvertScreeningToConsultation") == true)
            {
                // A missing context function is skipped without error, and both this branch and
                // the next one call the same RequestVirtualConsultation function.
                if (context.ContextFunctions.ContainsKey("RequestVirtualConsultation"))
                    context.ContextFunctions["RequestVirtualConsultation"](null);

            }
            else if (item.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p => p.QuestionValue == "RequestVirtualConsultation") == true)
            {
                if (context.ContextFunctions.ContainsKey("RequestVirtualConsultation"))
                    context.ContextFunctions["RequestVirtualConsultation"](null);
            }
            else if (item.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p => p.QuestionValue == "CloseConsultation") == true)
            {
                if (context.ContextFunctions.ContainsKey("CloseConsultation"))
                    context.ContextFunctions["CloseConsultation"](null);
            }
            else if (item.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p => p.QuestionValue == "CompleteConsultation") == true)
            {
                if (context.ContextFunctions.ContainsKey("CompleteConsultation"))
                    context.ContextFunctions["CompleteConsultation"](null);
            }
            else if (item.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p => p.QuestionValue == "ConvertToPatient") == true)
            {
                // The "ConvertToPatient" value calls a function registered under a different key,
                // "ConvertToPatientNav".
                if (context.ContextFunctions.ContainsKey("ConvertToPatientNav"))
                    context.ContextFunctions["ConvertToPatientNav"](null);
            }
            else if (item.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p => p.QuestionValue == "NavPatientHome") == true)
            {
                if (context.ContextFunctions.ContainsKey("NavPatientHome"))
                    context.ContextFunctions["NavPatientHome"](null);
            }
            else if (item.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p => p.QuestionValue == "OpenNextQuestionnaire") == true)
            {
                if (context.ContextFunctions.ContainsKey("OpenNextQuestionnaire"))
                    context.ContextFunctions["OpenNextQuestionnaire"](null);
            }
            else if (item.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p => p.QuestionValue == "CompleteConsultationBackground") == true)
            {
                if (context.ContextFunctions.ContainsKey("CompleteConsultationBackground"))
                    context.ContextFunctions["CompleteConsultationBackground"](null);
            }
            else if (item.QuestionnaireItemPropertyItems.First().QuestionnaireDependants?.Any(p => p.QuestionValue == "EmergencyButton") == true)
            {
                if (context.ContextFunctions.ContainsKey("EmergencyButton"))
                    context.ContextFunctions["EmergencyButton"](null);
            }

            // Runs after whichever action branch matched, or after none, whenever the context
            // registers it.
            if (context.ContextFunctions.ContainsKey("DefaultButtonActions"))
                context.ContextFunctions["DefaultButtonActions"](null);


            // Settings of every property item are searched, not just the first, so each
            // "openDigitalCabinet" setting opens its own cabinet. Guid.Parse throws
            // FormatException if a value is not a GUID.
            foreach (var o in item.QuestionnaireItemPropertyItems.SelectMany(q => q.QuestionnaireItemPropertyItemSettings).Where(o => o.Name == "openDigitalCabinet"))
            {
                if (context.ContextFunctions.ContainsKey("OpenDigitalCabinet"))
                {
                    context.ContextFunctions["OpenDigitalCabinet"](Guid.Parse(o.Value));
                }
            }


            // The handler reports true on every path that does not throw.
            return true;
        }

        /// <summary>
        /// Works like the button handler but reads dependants and settings from
        /// ConsultationExamination, checks fewer action names, and never calls
        /// DefaultButtonActions.
        /// </summary>
        private bool control_VisibilityDependentExecuteAddMatchingDependants(TorretecControl control, ITorretecFormBuilderContext context)
        {

            // Same first-match-wins order as the button handler. ConvertScreeningToConsultation
            // also maps to RequestVirtualConsultation here.
            if (ConsultationExamination.QuestionnaireDependants?.Any(p => p.QuestionValue == "ConvertScreeningToConsultation") == true)
            {
                if (context.ContextFunctions.ContainsKey("RequestVirtualConsultation"))
                    context.ContextFunctions["RequestVirtualConsultation"](null);

            }
            else if (ConsultationExamination.QuestionnaireDependants?.Any(p => p.QuestionValue == "RequestVirtualConsultation") == true)
            {
                if (context.ContextFunctions.ContainsKey("RequestVirtualConsultation"))
                    context.ContextFunctions["RequestVirtualConsultation"](null);
            }
            else if (ConsultationExamination.QuestionnaireDependants?.Any(p => p.QuestionValue == "CloseConsultation") == true)
            {
                if (context.ContextFunctions.ContainsKey("CloseConsultation"))
                    context.ContextFunctions["CloseConsultation"](null);
            }
            else if (ConsultationExamination.QuestionnaireDependants?.Any(p => p.QuestionValue == "CompleteConsultation") == true)
            {
                if (context.ContextFunctions.ContainsKey("CompleteConsultation"))
                    context.ContextFunctions["CompleteConsultation"](null);
            }
            else if (ConsultationExamination.QuestionnaireDependants?.Any(p => p.QuestionValue == "CompleteConsultationBackground") == true)
            {
                if (context.ContextFunctions.ContainsKey("CompleteConsultationBackground"))
                    context.ContextFunctions["CompleteConsultationBackground"](null);
            }
            else if (ConsultationExamination.QuestionnaireDependants?.Any(p => p.QuestionValue == "NavPatientHome") == true)
            {
                if (context.ContextFunctions.ContainsKey("NavPatientHome"))
                    context.ContextFunctions["NavPatientHome"](null);
            }

            // Only ConsultationExamination's own settings are searched, and each matching value
            // must parse as a GUID.
            foreach (var o in ConsultationExamination.QuestionnaireItemPropertyItemSettings.Where(o => o.Name == "openDigitalCabinet"))
            {
                if (context.ContextFunctions.ContainsKey("OpenDigitalCabinet"))
                {
                    context.ContextFunctions["OpenDigitalCabinet"](Guid.Parse(o.Value));
                }
            }


            // Always true once the dispatch finishes without an exception.
            return true;
        }
    }
}
