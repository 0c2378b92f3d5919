/*
 * Turns the section's questionnaire items and their property-item settings into a tree of form
 * controls: a Form root, one collapsible container per group name, and one sub-form per item that
 * has a class name. After building the tree, the method makes several passes over it in a fixed
 * order. It marks required-value controls, then builds a map from each formula property item to
 * the controls its calculation involves, then passes multi-instance format control ids to the
 * visibility helpers, and finally writes formula settings onto the controls that got a map entry.
 * Every pass changes the same control objects held in the local controls list, so a later pass
 * sees, and may overwrite, what an earlier one set. The body has no await, so all of this runs
 * synchronously before the returned task completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Providers.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace CYVOVAN.Core.Models.Mobile
{
    public partial class QuestionnaireGroup : IGuidPrimaryKey, ISyncTable
    {

        /// <summary>
        /// Builds the whole section as one Form control whose children are one collapsible
        /// container per group name of its items. Only patientControls and permissions are read here;
        /// the remaining ids, the repository, the selected user and idsToExclude are accepted but
        /// not used in this body.
        /// </summary>
        public async Task<TorretecControl> GetTorretecControlAsync(IRepoService<SQLiteAsyncConnection> _repo,
            List<TorretecControl> patientControls,
            List<PermissionWithRights> permissions,
            Guid patientId, Guid questionnaireId, Guid userId, ISelectedUser selectedUser, Guid? consultationId = null, Guid? visitId = null, Guid? episodeId = null, Guid? projectId = null, List<Guid> idsToExclude = null)
        {



            #region Generic Input Control Access / Multi Instance / Multi-Checkbox Helpers
            Dictionary<Guid, List<ControlLookup>> customLookups = new Dictionary<Guid, List<ControlLookup>>();

            // Filled from forbiddenMultiInputs below. Each entry pairs a multi-instance format
            // GUID with the control ids it names, and the Forbidden Inputs loop reads the entries.
            List<Tuple<Guid, List<Guid>>> multiInstannceControls = new List<Tuple<Guid, List<Guid>>>();

            // Only spaces are removed before the suffix is added, so a section named "Blood Test"
            // gives "BloodTestForm" and other whitespace is kept. The containers compute the same
            // string inline, so containers and sub-forms share one form identifier.
            string formIdentifier = this.Name.Replace(" ", "") + "Form";


            // Any property item carrying "multiInstanceStringFormat" may also carry
            // "multiInstanceStringFormatControlIds". If that second setting is absent, the id
            // list is empty, and empty segments are skipped. Guid.Parse throws on a non-GUID
            // format value, and so does new Guid on a non-GUID id segment. The query is
            // deferred, so these exceptions surface in the loop below, not here.
            var forbiddenMultiInputs = this.QuestionnaireItems
                .OrderBy(o => o.Sequence)
                .SelectMany(item => item.QuestionnaireItemPropertyItems.Where(o => o.QuestionnaireItemPropertyItemSettings.Any(s => s.Name == "multiInstanceStringFormat")),
                    (item, ConsultationExamination) => new
                    {
                        FormatString = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "multiInstanceStringFormat")?.Value,
                        ControlIds = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "multiInstanceStringFormatControlIds")?.Value
                    })
                .Select(a =>
                    new Tuple<Guid, List<Guid>>(
                        Guid.Parse(a.FormatString),
                        (a.ControlIds ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(z => new Guid(z)).ToList())
                );

            // Enumerating here runs the deferred query once, in item Sequence order. Each tuple is
            // copied into the list, so the later loop does not parse the settings again.
            foreach (var forbiddenInputSet in forbiddenMultiInputs)
            {
                multiInstannceControls.Add(forbiddenInputSet);
            }

            // Selects property items that have any setting whose name starts with "formula". An
            // item with only "formulaValues" is therefore included with a null Formula, while
            // "billingFormula" alone does not qualify. The query stays deferred until the Apply
            // Formulas loop, which runs it after the matrix is filled.
            var multiInputs = this.QuestionnaireItems
                .OrderBy(o => o.Sequence)
                .SelectMany(item => item.QuestionnaireItemPropertyItems.Where(o => o.QuestionnaireItemPropertyItemSettings.Any(a => a.Name.StartsWith("formula"))),
                    (item, ConsultationExamination) => new
                    {
                        CalculatedControlId = ConsultationExamination.Id,
                        Formula = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "formula")?.Value,
                        FormulaValues = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "formulaValues")?.Value,
                    })
                .Select(ConsultationExamination => new Tuple<Guid, string, string>(ConsultationExamination.CalculatedControlId, ConsultationExamination.Formula, ConsultationExamination.FormulaValues));

            #endregion

            // One container per group name, which takes its ControlId and settings from the first
            // item's first property item. An item with no property items gets an empty ControlId.
            // ToDictionary throws if that property item has two settings with the same Name.
            var controls = this.QuestionnaireItems.GroupBy(o => o.GroupName).Select(g => g.First()).Select(o => new TorretecControl
            {
                ControlId = o.QuestionnaireItemPropertyItems.FirstOrDefault()?.Id ?? Guid.Empty,
                ClassName = o.ClassName,

                ControlType = TorretecControlType.CollapsableContainer,

                FormIdentifier = this.Name.Replace(" ", "") + "Form",
                CustomSettings = o.QuestionnaireItemPropertyItems.FirstOrDefault()?.QuestionnaireItemPropertyItemSettings.ToDictionary(c => c.Name, i => i.Value),

                PopupSetup = new PopupSetup
                {
                    HeaderBackgroundColor = o.QuestionnaireItemPropertyItems.FirstOrDefault()?.QuestionnaireItemPropertyItemSettings.Any(q => q.Name == "hexBackgroundColor") == true ?
                        Color.FromHex(o.QuestionnaireItemPropertyItems.FirstOrDefault().QuestionnaireItemPropertyItemSettings.FirstOrDefault(q => q.Name == "hexBackgroundColor").Value) :
                        o.ClassName?.Contains("mfx-consultation-fail") == true ? (Color)Application.Current.Resources["ErrorColor"] :
                        o.ClassName?.Contains("mfx-consultation-success") == true ? (Color)Application.Current.Resources["GreenColor"]
                        : Color.FromHex("#1f78b1"),

                    Margin = GetThickness(o.QuestionnaireItemPropertyItems.FirstOrDefault()?.QuestionnaireItemPropertyItemSettings?.FirstOrDefault(i => i.Name == "popupMargin")?.Value ?? null)
                },
                TextColor = o.QuestionnaireItemPropertyItems.FirstOrDefault()?.QuestionnaireItemPropertyItemSettings.FirstOrDefault(q => q.Name == "hexTextColor")?.Value,
                Text = o.GroupName,


                ControlVisibilityDependents = o.QuestionnaireItemPropertyItems.FirstOrDefault() == null ? new List<ControlVisibilityDependent>() : GetControlVisibilityDependants(o.QuestionnaireItemPropertyItems.FirstOrDefault(), patientControls, permissions),

                InnerControls = this.QuestionnaireItems.Where(z => z.ClassName != null && z.GroupName == o.GroupName).Select(z => new TorretecControl
                {
                    ControlId = z.QuestionnaireItemPropertyItems.FirstOrDefault()?.Id ?? Guid.Empty,
                    ClassName = z.ClassName,
                    ControlType = TorretecControlType.SubForm,
                    Text = "QuestionnaireItem: " + z.Name,
                    FormIdentifier = formIdentifier
                }).ToList()
                
            }).ToList();


            #region Add custom field requirements

            // Visits, in item Sequence order, each property item that has a requiresValue setting
            // or a requiresValueMessage setting; either one is enough.
            foreach (var q in this
                .QuestionnaireItems
                .OrderBy(o => o.Sequence)
                .SelectMany(qi => qi.QuestionnaireItemPropertyItems.Where(o => o.QuestionnaireItemPropertyItemSettings.Any(q => q.Name == "requiresValue" || q.Name == "requiresValueMessage")),
                    (qi, qipi) => new CustomRequiresValueModel()
                    {
                        ControlId = qipi.Id,
                        RequiresValue = qipi.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "requiresValue")?.Value,
                        RequiresValueMessage = qipi.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "requiresValueMessage")?.Value,
                    }))
            {
                // Searches the containers in list order and checks each container's own id before
                // its direct sub-forms. A group's first item produces both a container and, when
                // its class name is set, a sub-form with the same id, so the container is the one
                // returned for it.
                var getControl = controls.Select(s =>
                {
                    if (s.ControlId == q.ControlId)
                    {
                        return s;
                    }
                    return s.InnerControls.Where(z => z.ControlId == q.ControlId).FirstOrDefault();
                }).Where(o => o != null).FirstOrDefault();

                // getControl is null when the id belongs to a property item that is not the first
                // of its item. In that case the entry is skipped.
                if (getControl == null)
                {
                    continue;
                }
                // Set whenever the control is found, even when only a message was configured. The
                // Apply Formulas pass later replaces this trigger with "trigger-calc-parent" on
                // the formula controls it updates.
                getControl.CustomValidationTrigger = "condition-checker";

                // A null RequiresValue makes the lifted comparison false, and so does an empty
                // string, so only a non-empty value writes the two settings. The indexer adds or
                // overwrites, and the message is written even when it is null.
                if (q.RequiresValue?.Length > 0)
                {
                    getControl.CustomSettings["requiresValue"] = q.RequiresValue;
                    getControl.CustomSettings["requiresValueMessage"] = q.RequiresValueMessage;
                    continue;
                }
            }
            #endregion



            #region Formula Matrix Setup

            // The controls built above carry their item's ClassName, and this filter keeps those
            // that are not reports. Because the query is deferred, it reads the controls
            // as they are when the dependants loop enumerates it.
            var dependants = this.QuestionnaireItems
                .OrderBy(o => o.Sequence)
               .Select(item => new
               {
                   QuestionnaireItem = item,
                   Dependants = controls.Where(q => q.ClassName != null && q.ClassName.Contains("mfx-consultation-report") == false)
                  .Select(o => o.InnerControls)
                  .Union(controls.Where(i => i.ClassName != null && i.ClassName.Contains("mfx-consultation-report") == false).Select(s => new List<TorretecControl> { s }))
                  .SelectMany(o => o).Where(q => q != null),
               });

            // Keys are the ids of formula or billingFormula property items; values are the
            // controls that calculation involves. The only reader in this method is the Apply
            // Formulas pass, which uses the keys to decide which controls get formula settings.
            Dictionary<Guid, List<TorretecControl>> costFormulaMatrix = new Dictionary<Guid, List<TorretecControl>>();

            // Iterates items in collection order, not Sequence order. Each element is itself a
            // sequence: the ids of that item's property items that carry formula or
            // billingFormula.
            foreach (var controlId in QuestionnaireItems.Where(o => o.QuestionnaireItemPropertyItems != null && o.QuestionnaireItemPropertyItems.Any(a => a.QuestionnaireItemPropertyItemSettings.Any(s => s.Name == "formula" || s.Name == "billingFormula"))).Select(o => o.QuestionnaireItemPropertyItems.Where(q => q.QuestionnaireItemPropertyItemSettings.Any(a => a.Name == "formula" || a.Name == "billingFormula")).Select(q => q.Id)))
            {
                foreach (var controlIdInner in controlId)
                {
                    // Rescans every formula-bearing item for each id. For every item whose
                    // property items do not have that id, itemCal below is empty and nothing
                    // happens. As a result, pp.ControlId always equals controlIdInner.
                    foreach (var q in QuestionnaireItems.Where(o => o.QuestionnaireItemPropertyItems != null && o.QuestionnaireItemPropertyItems.Any(a => a.QuestionnaireItemPropertyItemSettings.Any(s => s.Name == "formula" || s.Name == "billingFormula"))).Select(o => o.QuestionnaireItemPropertyItems.Where(q => q.QuestionnaireItemPropertyItemSettings.Any(a => a.Name == "formula" || a.Name == "billingFormula"))))
                    {
                        var itemCal = q.Where(o => o.Id == controlIdInner);
                        var pps = itemCal
                            .Select(i => new
                            {
                                ControlId = i.Id,
                                FormulaControlIdInvolved = new CustomCostFormulaModel()
                                {
                                    Formula = i.QuestionnaireItemPropertyItemSettings.FirstOrDefault(s => s.Name == "formula" || s.Name == "billingFormula")?.Value,
                                    Values = i.QuestionnaireItemPropertyItemSettings.FirstOrDefault(s => s.Name == "formulaValues")?.Value
                                }
                            });
                        // Only the id of each match is read below. The matching control is found
                        // by scanning the containers, and each successful lookup ends the
                        // container loop with break.
                        foreach (var pp in pps)
                        {
                            foreach (var control in controls)
                            {
                                // The first match creates the entry with Add. The else branch
                                // appends with AddRange instead, which is the path taken when the
                                // same id is matched again, for example from a duplicated property
                                // item id, because Add would throw on an existing key.
                                if (costFormulaMatrix.ContainsKey(controlIdInner) == false)
                                {
                                    // Direct match: the container itself, or one of its direct
                                    // sub-forms, carries the id.
                                    if (new[] { control }.Any(o => o.ControlId == pp.ControlId) || new[] { control }.SelectMany(o => o.InnerControls).Any(o => o.ControlId == pp.ControlId))
                                    {
                                        costFormulaMatrix.Add(controlIdInner, new[] { control }.Where(o => o.ControlId == pp.ControlId || o.InnerControls.Any(q => q.ControlId == pp.ControlId)).Select(o =>
                                        {

                                            // When the container has sub-forms, the sub-form with
                                            // the id is stored instead of the container. A formula
                                            // on a group's first item therefore points at that
                                            // item's sub-form, which shares the container's id.
                                            if (o.InnerControls.Count > 0)
                                            {
                                                return o.InnerControls.First(o => o.ControlId == pp.ControlId);
                                            }
                                            return o;
                                        }).ToList());
                                        // Leaving the container loop here means only one of the
                                        // three lookups adds controls for this id.
                                        break;
                                    }

                                    // First fallback, tried on each container pass where the
                                    // direct test fails. It looks one level deeper, inside
                                    // sub-forms whose class contains "mfx-consultation-report".
                                    // This test does not depend on the current container, so a
                                    // report match can be taken on the first pass before a later
                                    // container with a direct match is reached.
                                    if (controls.SelectMany(o => o.InnerControls).Where(z => z.ClassName != null && z.ClassName.Contains("mfx-consultation-report")).Select(o => o.InnerControls.Where(o => o.ControlId == pp.ControlId).Select(s => s).FirstOrDefault()).Where(q => q != null).FirstOrDefault() != null)
                                    {
                                        // Every report-nested control with the id is stored, not
                                        // only the first one.
                                        costFormulaMatrix.Add(controlIdInner, controls.SelectMany(o => o.InnerControls).Where(z => z.ClassName != null && z.ClassName.Contains("mfx-consultation-report")).SelectMany(o => o.InnerControls.Where(o => o.ControlId == pp.ControlId).Select(s => s).ToList()).ToList());
                                        break;
                                    }

                                    // Second fallback: the same one-level-deeper search, under
                                    // sub-forms whose class contains "analysis-box". Containers
                                    // with no sub-forms are mapped to null and dropped first. If
                                    // none of the three tests matches on any container, the id
                                    // gets no matrix entry.
                                    if (controls.Select(o => o.InnerControls.Count == 0 ? null : o.InnerControls.Where(o => o.ClassName != null && o.ClassName.Contains("analysis-box"))).Where(o => o != null && o.Any()).SelectMany(o => o).SelectMany(o => o.InnerControls).Where(q => q != null && q.ControlId == pp.ControlId).Any())
                                    {
                                        costFormulaMatrix.Add(controlIdInner, controls.Select(o => o.InnerControls.Count == 0 ? null : o.InnerControls.Where(o => o.ClassName != null && o.ClassName.Contains("analysis-box"))).Where(o => o != null && o.Any()).SelectMany(o => o).SelectMany(o => o.InnerControls.Where(q => q.ControlId == pp.ControlId)).ToList());
                                        break;
                                    }
                                } else
                                {
                                    // Repeats the three lookups above in the same order, appending
                                    // matches to the existing entry instead of creating one.
                                    if (new[] { control }.Any(o => o.ControlId == pp.ControlId) || new[] { control }.SelectMany(o => o.InnerControls).Any(o => o.ControlId == pp.ControlId))
                                    {
                                        costFormulaMatrix[controlIdInner].AddRange(new[] { control }.Where(o => o.ControlId == pp.ControlId || o.InnerControls.Any(q => q.ControlId == pp.ControlId)).Select(o =>
                                        {

                                            if (o.InnerControls.Count > 0)
                                            {
                                                return o.InnerControls.First(o => o.ControlId == pp.ControlId);
                                            }
                                            return o;
                                        }).ToList());
                                        break;
                                    }

                                    if (controls.SelectMany(o => o.InnerControls).Where(z => z.ClassName != null && z.ClassName.Contains("mfx-consultation-report")).Select(o => o.InnerControls.Where(o => o.ControlId == pp.ControlId).Select(s => s).FirstOrDefault()).Where(q => q != null).FirstOrDefault() != null)
                                    {
                                        costFormulaMatrix[controlIdInner].AddRange(controls.SelectMany(o => o.InnerControls).Where(z => z.ClassName != null && z.ClassName.Contains("mfx-consultation-report")).SelectMany(o => o.InnerControls.Where(o => o.ControlId == pp.ControlId).Select(s => s).ToList()));
                                        break;
                                    }

                                    if (controls.Select(o => o.InnerControls.Count == 0 ? null : o.InnerControls.Where(o => o.ClassName != null && o.ClassName.Contains("analysis-box"))).Where(o => o != null && o.Any()).SelectMany(o => o).SelectMany(o => o.InnerControls).Where(q => q != null && q.ControlId == pp.ControlId).Any())
                                    {
                                        costFormulaMatrix[controlIdInner].AddRange(controls.Select(o => o.InnerControls.Count == 0 ? null : o.InnerControls.Where(o => o.ClassName != null && o.ClassName.Contains("analysis-box"))).Where(o => o != null && o.Any()).SelectMany(o => o).SelectMany(o => o.InnerControls.Where(q => q.ControlId == pp.ControlId)).ToList());
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
            }

            // The Dependants set does not depend on the item, so this outer loop repeats the same
            // scan once per questionnaire item. The matrix check in the filter below makes later
            // passes skip controls that an earlier pass already entered.
            foreach (var dependant in dependants)
            {
                // A candidate needs settings that hold formulaValues plus either formula or
                // billingFormula, and no matrix entry yet. The filter runs lazily as the loop
                // advances, so an entry added for one control is already visible when the next
                // control is tested.
                foreach (var innerControl in dependant.Dependants.Where(o => (o.CustomSettings != null && (o.CustomSettings.ContainsKey("formula") || o.CustomSettings.ContainsKey("billingFormula"))) && (o.CustomSettings.ContainsKey("formulaValues") && false == costFormulaMatrix.ContainsKey(o.ControlId))))
                {
                    // Collects, across all dependants, the sub-forms whose class contains
                    // "mfx-consultation-report" and that have settings.
                    var custom_dependants = dependant.Dependants.Select(o => o.InnerControls.Where(z => z != null && z.ClassName != null && z.ClassName.Contains("mfx-consultation-report")).Select(o => o)).Where(o => o != null && o.Count() > 0).SelectMany(o => o.Where(i => i.CustomSettings != null)).ToList();
                    // Takes the next level down: the children of those report sub-forms that have
                    // settings, flattened in order.
                    var secondary_custom_dependants = custom_dependants.Select(j => j.InnerControls != null ? j.InnerControls.Where(o => o.CustomSettings != null) : null).Where(o => o != null && o.Count() > 0).SelectMany(o => o).ToList();
                    // Replaces those children with new controls that carry "trigger-calc-sub" and
                    // keep the same ControlId, class, type, form identifier and read-only flag.
                    // CustomSettings is assigned by reference, so each copy shares its source's
                    // settings dictionary. InnerControls is not carried over.
                    secondary_custom_dependants = secondary_custom_dependants.Select(o =>
                    {
                        return new TorretecControl
                        {
                            ControlId = o.ControlId,
                            CustomValidationTrigger = "trigger-calc-sub",
                            ClassName = o.ClassName,
                            ControlType = o.ControlType,
                            CustomSettings = o.CustomSettings,
                            FormIdentifier = o.FormIdentifier,
                            IsReadOnly = o.IsReadOnly
                        };
                    }).ToList();
                    // Every dependant whose settings include a "calculation" key. The query is
                    // evaluated lazily, when the generic branch below builds its entry.
                    var misplaced_custom_dependants = dependant.Dependants.Where(o => o.CustomSettings != null).Where(o => o.CustomSettings.ContainsKey("calculation"));

                    // The factor path runs only when elemAsFormulaFactor is exactly the string
                    // "true"; any other value falls through to the generic branch.
                    if (innerControl.CustomSettings != null && innerControl.CustomSettings.ContainsKey("elemAsFormulaFactor") && innerControl.CustomSettings["elemAsFormulaFactor"] == "true")
                    {
                        // The report children are read by position. With copies [A, B, C, D], A is
                        // the factor control, [B, C, D] are the controls to parse, B supplies the
                        // second formula and C is the factor.
                        var factorControl = secondary_custom_dependants.FirstOrDefault();
                        var controlsToParseCalculation = secondary_custom_dependants.Skip(1).ToList();
                        var secondFormula = controlsToParseCalculation.FirstOrDefault();
                        var factor = controlsToParseCalculation.Skip(1).FirstOrDefault();
                        // At least three report children are needed. With fewer, this path is
                        // skipped and the generic branch handles the control.
                        if (factorControl != null && controlsToParseCalculation.Count > 0 && secondFormula != null && factor != null)
                        {
                            innerControl.CustomSettings.Add("formula", secondFormula.CustomSettings["formula"]);
                            innerControl.CustomSettings.Add("formulaValues", secondFormula.CustomSettings["formulaValues"]);

                            if (costFormulaMatrix.ContainsKey(innerControl.ControlId))
                            {
                                costFormulaMatrix[innerControl.ControlId].Add(factorControl);
                                costFormulaMatrix[innerControl.ControlId].AddRange(controlsToParseCalculation);

                            }
                            else
                            {
                                // The new entry lists the factor control first, followed by the
                                // controls to parse.
                                costFormulaMatrix.Add(innerControl.ControlId, new List<TorretecControl>()
                                    {
                                        factorControl
                                    }.Union(controlsToParseCalculation).ToList()
                                );
                            }

                            // Skips the generic branch, so the control is not entered twice.
                            continue;
                        }
                    }

                    // Given the filter above, this test holds for every candidate that did not
                    // take the factor path.
                    if (innerControl.CustomSettings != null && (innerControl.CustomSettings.ContainsKey("billingFormula") || innerControl.CustomSettings.ContainsKey("formula")))
                    {
                        // The entry lists the "calculation" controls first, then the copied report
                        // children, then the control itself last.
                        costFormulaMatrix.Add(innerControl.ControlId, misplaced_custom_dependants.Union(secondary_custom_dependants).Union(new List<TorretecControl>()
                        {
                            innerControl
                        }).ToList());

                        continue;
                    }

                }
            }


            #endregion

            #region Forbidden Inputs
            // Runs after the matrix is built and before formulas are applied.
            foreach (var controlIdsFormat in multiInstannceControls)
            {
                var forbiddenInputValue = controlIdsFormat.Item1;
                var controlIds = controlIdsFormat.Item2;
                // Ids of the containers whose class contains "multi-checkbox-list". The query is
                // deferred and runs again for each Any call below.
                var multiInputChecker = controls.Where(o => o.ClassName != null && o.ClassName.Contains("multi-checkbox-list")).Select(o=>o.ControlId);
                foreach (var controlId in controlIdsFormat.Item2)
                {
                    // Only container ids are tested, so sub-form ids take the else branch.
                    // Concatenating with an empty string turns the GUID into its default
                    // hyphenated text.
                    if (multiInputChecker.Any(z => z == controlId))                    {
                        custom_input_set_extra_checker("" + forbiddenInputValue,controlId, controlIds);
                    } else
                    {

                        // Two callbacks are passed for the same control, in this order. This first
                        // one returns null; the next one returns the list it receives with one
                        // more dependant appended.
                        updateControlVisibilityDependants(controlId, List =>
                        {
                            return null;
                        });


                        updateControlVisibilityDependants(controlId, List =>
                        {
                            return List.Concat(new List<ControlVisibilityDependant>()
                            {
                                new ControlVisibilityDependant()
                                {
                                    // The appended dependant has IsVisible and HideOnInversion
                                    // both false, and uses the format GUID's text as its trigger
                                    // condition.
                                    HideOnInversion = false,
                                    IsVisible = false,
                                    TriggerCondition = "" + forbiddenInputValue
                                }
                            }).ToList();
                        });
                    }
                }
            }
            #endregion

            #region Apply Formulas

            // Enumerating multiInputs here runs its deferred query. Only property items that have
            // a matrix entry are updated.
            foreach (var controlFormulaModel in multiInputs)
            {
                if (costFormulaMatrix.ContainsKey(controlFormulaModel.Item1))
                {
                    // Same lookup as in the requires-value pass: each container's own id first,
                    // then its direct sub-forms.
                    var getControl = controls.Select(s =>
                    {
                        if (s.ControlId == controlFormulaModel.Item1)
                        {
                            return s;
                        }
                        return s.InnerControls.Where(z => z.ControlId == controlFormulaModel.Item1).FirstOrDefault();
                    }).Where(o => o != null).FirstOrDefault();

                    // The sub-forms built above get no settings dictionary in their initializer,
                    // so one is created before writing.
                    if (getControl.CustomSettings == null)
                    {
                        getControl.CustomSettings = new Dictionary<string, string>();
                    }

                    // Both settings are written from the tuple, adding or replacing. A property
                    // item with no "formula" setting writes null here, replacing any value already
                    // present.
                    if (true == getControl.CustomSettings.ContainsKey("formula"))
                    {
                        getControl.CustomSettings["formula"] = controlFormulaModel.Item2;
                    }
                    else
                    {
                        getControl.CustomSettings.Add("formula", controlFormulaModel.Item2);
                    }

                    if (true == getControl.CustomSettings.ContainsKey("formulaValues"))
                    {
                        getControl.CustomSettings["formulaValues"] = controlFormulaModel.Item3;
                    }
                    else
                    {
                        getControl.CustomSettings.Add("formulaValues", controlFormulaModel.Item3);
                    }

                    // Set last, so it overrides the "condition-checker" trigger from the
                    // requires-value pass.
                    getControl.CustomValidationTrigger = "trigger-calc-parent";
                }
            }

            #endregion

            // The root form keeps the section name, spaces included, as its Text, while its
            // children use the space-free form identifier. ToList gives the root a new list that
            // holds the same container objects the passes above changed.
            return new TorretecControl
            {
                PopupSetup = new PopupSetup
                {
                    Margin = this.GetThickness("0,0,0,0")
                },
                ControlType = TorretecControlType.Form,
                Text = this.Name,

                InnerControls = controls.ToList(),
            };
        }
    }
}
