/*
 * Turns the questionnaire group's items into a flat list of form controls, one per property item.
 * It merges in items from other groups named by a lookup setting, attaches lookup groups and
 * custom lookup lists, and then converts each property item. After conversion it reshapes the
 * list: it nests multi-instance members, multi-checkbox options and sub-group questions under
 * their heads, adds formula, required-value and required-group setup, and normalizes default and
 * dependency values. It finishes by applying the excluded-object rules for the current user. The
 * passes depend on one another's results, so their order matters, and the method records
 * required-value models on this group as a side effect.
 */
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Newtonsoft.Json;
using static Repository.Constants;
using Repository.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CYVOVAN.Core.Models.Mobile
{
    public partial class QuestionnaireGroup : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// Needs QuestionnaireItems loaded with their property items and settings. Database work
        /// goes through _repo, and patientControls is read only to resolve visibility dependencies
        /// that point outside this form. Each call appends to CustomRequiresValues and writes
        /// entries into CustomCheckBoxGroupRequiresValue.
        /// </summary>
        public async Task<List<TorretecControl>> ConvertQuestionnairGroup(Guid projectId, List<TorretecControl> patientControls, DBUserPermissions permissions, Guid userId, IRepository _repo, WorkflowStatus selectedUser)
        {
            // Sorting is deferred, so each later query on orderedItems sorts the items again.
            var orderedItems = QuestionnaireItems.OrderBy(o => o.Sequence);
            // Holds the ids of property items shown inside dialog popups, so the main conversion
            // does not turn them into controls a second time.
            var idsToExclude = new List<Guid>();
            // Each pair holds the id of a multi-instance head control and the ids of the member
            // controls that go inside it.
            var multiInstannceControls = new List<Tuple<Guid, List<Guid>>>();

            foreach (var item in orderedItems.OrderBy(o => o.Sequence))
            {
                // The head of an instance group is the item whose InstanceGroupId points to
                // itself; the other items carry the same InstanceGroupId but have their own Id.
                var isInstanceGroup = item.InstanceGroupId.HasValue && item.InstanceGroupId != Guid.Empty && item.InstanceGroupId == item.Id;
                if (isInstanceGroup)
                {
                    // Gathers the property-item ids of every other item in the same instance
                    // group; these later become the head control's inner controls.
                    var instanceControlIds = orderedItems.Where(o => o.InstanceGroupId == item.InstanceGroupId && o.Id != item.Id)
                        .SelectMany(o => o.QuestionnaireItemPropertyItems.Select(i => i.Id).ToList())
                        .ToList();
                    // The head's first property item stands for the whole group, so First throws
                    // if the head item has no property items.
                    multiInstannceControls.Add(new Tuple<Guid, List<Guid>>(item.QuestionnaireItemPropertyItems.First().Id, instanceControlIds));
                }
            }

            // Collects items borrowed from other groups. Union reads this list lazily, so items
            // added while the first sequence is being walked are visited once the loop reaches the
            // second sequence.
            var lookupGroupItems = new List<QuestionnaireItem>();
            foreach (var questionnaireItem in QuestionnaireItems.Union(lookupGroupItems).Where(o => o.QuestionnaireItemPropertyItems != null && o.QuestionnaireItemPropertyItems.Any(q => q.QuestionnaireItemPropertyItemSettings != null)))
            {
                if (questionnaireItem.QuestionnaireItemPropertyItems == null)
                    continue;

                foreach (var propertyItem in questionnaireItem.QuestionnaireItemPropertyItems)
                {
                    if (propertyItem.QuestionnaireItemPropertyItemSettings == null)
                        continue;

                    // Keeps one setting per Name, copied field by field from the first setting
                    // with that name. For example, two "formula" settings leave only the first
                    // one's value.
                    propertyItem.QuestionnaireItemPropertyItemSettings = propertyItem.QuestionnaireItemPropertyItemSettings
                        .GroupBy(o => o.Name)
                        .Select(o => new QuestionnaireItemPropertyItemSetting
                        {
                            Id = o.FirstOrDefault().Id,
                            QuestionnaireItemPropertyItemId = o.FirstOrDefault().QuestionnaireItemPropertyItemId,
                            Name = o.Key,
                            Sequence = o.FirstOrDefault().Sequence,
                            Status = o.FirstOrDefault().Status,
                            ChangedBy = o.FirstOrDefault().ChangedBy,
                            Datestamp = o.FirstOrDefault().Datestamp,
                            ServerCreated = o.FirstOrDefault().ServerCreated,
                            Value = o.FirstOrDefault().Value
                        }).ToList();

                    // Matches the name case-insensitively and, because of the ToList, works over a
                    // snapshot of the settings.
                    foreach (var setting in propertyItem.QuestionnaireItemPropertyItemSettings.Where(qipis => qipis.Name.ToLower().Equals("questionnairegrouplookupid") && qipis.Value != null).ToList())
                    {
                        var groupLookupId = Guid.Empty;
                        // If parsing fails, groupLookupId stays Guid.Empty and the setting is
                        // ignored.
                        Guid.TryParse(setting.Value, out groupLookupId);
                        var groupItems = new List<QuestionnaireItem>();
                        if (groupLookupId != Guid.Empty)
                        {
                            // Loads the referenced group together with its children; its items are
                            // then converted alongside this group's own items.
                            var lookupGroup = await _repo.Database.GetWithChildrenAsync<QuestionnaireGroup>(groupLookupId, true);
                            groupItems = lookupGroup.QuestionnaireItems;
                        }
                        if (groupItems.Count > 0)
                            lookupGroupItems.AddRange(groupItems);
                    }
                }
            }

            // Any exception while resolving lookup groups is swallowed, so conversion goes on with
            // whatever lookup groups are already attached.
            try
            {
                var lookupItems = QuestionnaireItems.Union(lookupGroupItems)
                    .Where(o => o.QuestionnaireItemPropertyItems.Any(i => i.QuestionnaireLookupGroupId.HasValue))
                    .ToList();
                if (lookupItems.Count > 0)
                {
                    // Only ids whose group is not yet attached are fetched from the database.
                    var toLoad = QuestionnaireItems.Union(lookupGroupItems)
                        .SelectMany(o => o.QuestionnaireItemPropertyItems.Where(z => z.QuestionnaireLookupGroupId.HasValue && z.QuestionnaireLookupGroup == null).Select(i => i.QuestionnaireLookupGroupId))
                        .Distinct()
                        .ToList();
                    toLoad = toLoad.Distinct().ToList();

                    // Accepts groups that have no project or that belong to the requested project.
                    var lookupGroups = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireLookupGroup>(o => toLoad.Contains(o.QuestionnaireLookupGroupId) && (o.ProjectId == null || o.ProjectId == projectId), true);
                    foreach (var load in lookupGroups)
                    {
                        // Values are loaded in a separate query for each group and replace
                        // whatever list the loaded group already had.
                        load.QuestionnaireLookupValues = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireLookupValue>(o => o.QuestionnaireLookupGroupId == load.Id, true);
                    }

                    foreach (var lookupItem in lookupItems)
                    {
                        foreach (var lookup in lookupItem.QuestionnaireItemPropertyItems.Where(o => o.QuestionnaireLookupGroupId.HasValue))
                        {
                            // A lookup that matches no loaded group keeps the group it already had.
                            lookup.QuestionnaireLookupGroup = lookupGroups.FirstOrDefault(o => o.QuestionnaireLookupGroupId == lookup.QuestionnaireLookupGroupId) ?? lookup.QuestionnaireLookupGroup;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Dialog popups are converted first so their inner control ids can be excluded below.
            // The dialog controls join the result only near the end, so the grouping passes in
            // between never see them.
            var dialogControls = QuestionnaireItems
                .Where(o => o.ClassName != null && o.ClassName.Contains("dialog-popup"))
                .Select(o => ConvertDialogPopup(o, projectId, patientControls, permissions, userId, _repo, selectedUser))
                .ToList();
            foreach (var dialogControl in dialogControls)
            {
                idsToExclude.AddRange(dialogControl.InnerControls.Select(o => o.ControlId).ToList());
            }

            // Keyed by lookup type id. A stock item becomes an option such as "ABC1 - Gauze (123)"
            // and drops the bracketed part when NappiCode is null.
            var customLookups = new Dictionary<Guid, List<ControlLookup>>();
            customLookups.Add(QuestionnaireLookupTypes.WoundcareStockItems, (await _repo.Database.Table<WoundcareStockItem>().ToListAsync())
                .Select(o => new ControlLookup(o.Id.ToString(), o.StockCode + " - " + o.Name + (o.NappiCode != null ? " (" + o.NappiCode + ")" : ""), false))
                .ToList());
            customLookups.Add(QuestionnaireLookupTypes.ConsultationPremises, (await _repo.Database.Table<Facility>().ToListAsync())
                .Select(o => new ControlLookup(o.Id.ToString(), o.Name, false))
                .ToList());

            // Creates one control for each property item, in item Sequence order. Later passes
            // rely on this order, because each header or sub-group applies to the controls that
            // follow it.
            var controls = QuestionnaireItems.Union(lookupGroupItems)
                .OrderBy(o => o.Sequence)
                .SelectMany(item => item.QuestionnaireItemPropertyItems.Where(o => !idsToExclude.Contains(o.Id)),
                    (item, propertyItem) => ConvertControl(item, propertyItem, projectId, patientControls, permissions, userId, _repo, selectedUser, customLookups))
                .ToList();

            // Picks up each property item that has either requiresValue or requiresValueMessage
            // and records both values, leaving null for a missing one.
            var requiresValues = QuestionnaireItems.Union(lookupGroupItems)
                .SelectMany(qi => qi.QuestionnaireItemPropertyItems.Where(o => o.QuestionnaireItemPropertyItemSettings.Any(q => q.Name == "requiresValue" || q.Name == "requiresValueMessage")),
                    (qi, qipi) => new CustomRequiresValueModel
                    {
                        ControlId = qipi.Id,
                        RequiresValue = qipi.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "requiresValue")?.Value,
                        RequiresValueMessage = qipi.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "requiresValueMessage")?.Value
                    })
                .ToList();
            foreach (var requiresValue in requiresValues)
            {
                var control = controls.FirstOrDefault(o => o.ControlId == requiresValue.ControlId);
                // FirstOrDefault returns null for a dialog-popup control, because those were
                // excluded from controls, and such a control is skipped here.
                if (control != null && (control.ControlType == TorretecControlType.Switch || control.ControlType == TorretecControlType.Toggle || control.ControlType == TorretecControlType.CheckBox))
                {
                    // For boolean-style controls, "1" becomes true and anything else, including a
                    // missing value, becomes false.
                    requiresValue.RequiresValue = requiresValue.RequiresValue != null && requiresValue.RequiresValue.ToString() == "1";
                }
            }
            // Nothing here clears the list, so calling this method again adds the models a second
            // time.
            CustomRequiresValues.AddRange(requiresValues);

            // Turns each instance-group head into a MultiInstance control and moves its members
            // out of the top-level list and into InnerControls.
            var instanceGroupControls = controls.Where(o => multiInstannceControls.Any(m => m.Item1 == o.ControlId)).ToList();
            foreach (var multiInstanceControl in instanceGroupControls)
            {
                multiInstanceControl.ControlType = TorretecControlType.MultiInstance;
                multiInstanceControl.InnerControls = controls.Where(o => multiInstannceControls.First(m => m.Item1 == multiInstanceControl.ControlId).Item2.Contains(o.ControlId)).ToList();
                foreach (var innerControl in multiInstanceControl.InnerControls)
                {
                    controls.Remove(innerControl);
                }

                // Reads the string format for the head from its own settings; both settings must
                // be present before a setup is created.
                var setup = QuestionnaireItems.OrderBy(o => o.Sequence)
                    .SelectMany(item => item.QuestionnaireItemPropertyItems.Where(o => o.Id == multiInstanceControl.ControlId),
                        (item, ConsultationExamination) => new
                        {
                            StringFormat = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "multiInstanceStringFormat")?.Value,
                            ControlIds = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "multiInstanceStringFormatControlIds")?.Value
                        })
                    .FirstOrDefault();
                if (setup != null && setup.StringFormat != null && setup.ControlIds != null)
                {
                    // ControlValueIds is a comma-separated list in which every entry must be a
                    // GUID, because new Guid throws on any other text.
                    multiInstanceControl.MultiInstanceSetup = new MultiInstanceSetup
                    {
                        StringFormat = setup.StringFormat,
                        ControlValueIds = setup.ControlIds.Split(',', StringSplitOptions.None).Select(o => new Guid(o)).ToList()
                    };
                }
            }

            // Picks every property item with a setting whose name starts with "formula", then
            // reads the exact "formula" and "formulaValues" settings from it.
            var formulaControls = QuestionnaireItems.OrderBy(o => o.Sequence)
                .SelectMany(item => item.QuestionnaireItemPropertyItems.Where(o => o.QuestionnaireItemPropertyItemSettings.Any(a => a.Name.StartsWith("formula"))),
                    (item, ConsultationExamination) => new
                    {
                        Id = ConsultationExamination.Id,
                        Formula = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "formula")?.Value,
                        FormulaControlIds = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "formulaValues")?.Value
                    })
                .ToList();
            foreach (var formulaControl in formulaControls)
            {
                // Finds nothing when the control was moved inside a multi-instance head or was
                // never created, and such a formula is skipped.
                var control = controls.FirstOrDefault(o => o.ControlId == formulaControl.Id);
                if (control != null)
                {
                    control.FormulaSetup = new FormulaSetup();
                    control.FormulaSetup.Formula = formulaControl.Formula;
                    // formulaValues holds a JSON array of GUIDs; when it is missing, the list is
                    // left empty.
                    control.FormulaSetup.FormulControlIds = formulaControl.FormulaControlIds != null ? JsonConvert.DeserializeObject<List<Guid>>(formulaControl.FormulaControlIds) : new List<Guid>();
                }
            }

            // Depends on list order: each "multi-checkbox-list-item" becomes an option of the most
            // recent header. Items that appear before any header are left unchanged.
            TorretecControl checkBoxListHeader = null;
            foreach (var control in controls.Where(o => o.ClassName != null && o.ClassName.Contains("multi-checkbox-list")))
            {
                if (control.ClassName.Contains("multi-checkbox-list-header"))
                {
                    checkBoxListHeader = control;
                    if (checkBoxListHeader.LookupSetup == null)
                        checkBoxListHeader.LookupSetup = new LookupSetup();
                    checkBoxListHeader.LookupSetup.LookupsHasSeperateBindings = true;
                    checkBoxListHeader.ControlType = TorretecControlType.MultiCheckBox;
                    if (checkBoxListHeader.ControlLookups == null)
                        checkBoxListHeader.ControlLookups = new List<ControlLookup>();
                    if (checkBoxListHeader.InnerControls == null)
                        checkBoxListHeader.InnerControls = new List<TorretecControl>();
                }
                else if (checkBoxListHeader != null && control.ClassName.Contains("multi-checkbox-list-item"))
                {
                    // The option's key is the item's BindingProperty and its text is the item's
                    // Text. The item stays in the list but gets no view of its own.
                    checkBoxListHeader.ControlLookups.Add(new ControlLookup(control.BindingProperty, control.Text, false));
                    control.DoNotAddView = true;
                    control.DefaultValue = false;
                }
            }

            TorretecControl subGroup = null;
            // Matches whole class tokens by splitting on spaces, whereas the checkbox pass above
            // matched substrings. For example, "card sub-group-question" counts as a question but
            // "my-sub-group" does not count as a head.
            foreach (var control in controls.Where(o => o.ClassName != null && o.ClassName.Split(" ", StringSplitOptions.None).Any(a => a == "sub-group" || a == "sub-group-question")))
            {
                if (control.ClassName.Split(" ", StringSplitOptions.None).Any(o => o == "sub-group"))
                {
                    subGroup = control;
                    if (subGroup.InnerControls == null)
                        subGroup.InnerControls = new List<TorretecControl>();
                }
                else if (subGroup != null)
                {
                    // A question placed before any sub-group head is ignored. A nested question
                    // also stays in the top-level list, marked with DoNotAddView.
                    subGroup.InnerControls.Add(control);
                    control.DoNotAddView = true;
                }
            }

            // Failures while building required groups are swallowed, so the form still loads
            // without those rules.
            try
            {
                // Groups property items by the value of their requiredGroup setting and works out
                // each item's control type from the property item itself rather than from the
                // converted control.
                var requiredGroups = QuestionnaireItems.Union(lookupGroupItems)
                    .SelectMany(qi => qi.QuestionnaireItemPropertyItems.Where(o => o.QuestionnaireItemPropertyItemSettings.Any(q => q.Name == "requiredGroup")),
                        (qi, o) => new
                        {
                            Id = o.Id,
                            GroupName = o.QuestionnaireItemPropertyItemSettings.FirstOrDefault(q => q.Name == "requiredGroup")?.Value,
                            ControlType = GetControlType(o)
                        })
                    .GroupBy(a => a.GroupName)
                    .ToList();
                foreach (var requiredGroup in requiredGroups)
                {
                    var checkBoxes = requiredGroup.Where(s => s.ControlType == TorretecControlType.CheckBox || s.ControlType == TorretecControlType.MultiCheckBox).ToList();
                    var label = requiredGroup.Where(s => s.ControlType == TorretecControlType.Label).FirstOrDefault();
                    if (checkBoxes.Count > 0)
                    {
                        // Assigning by key means that a group name already present on this group
                        // is replaced. Only groups that contain at least one checkbox are
                        // recorded, each with the first label in the group, if there is one.
                        CustomCheckBoxGroupRequiresValue[requiredGroup.Key] = new CustomCheckBoxGroupRequiresValueModel
                        {
                            ControlIds = checkBoxes.Select(a => a.Id).ToList(),
                            LabeControlId = label?.Id
                        };
                    }
                }
            }
            catch (Exception)
            {
            }

            controls.AddRange(dialogControls);
            // Includes inner controls one level deep, so nested members, dialog contents and
            // sub-group questions are normalized as well.
            var allControls = controls.Union(controls.Where(o => o.InnerControls != null).SelectMany(o => o.InnerControls));
            var labelControlTypes = new List<TorretecControlType> { TorretecControlType.Entry, TorretecControlType.Picker, TorretecControlType.Editor };

            foreach (var control in allControls)
            {
                if (labelControlTypes.Contains(control.ControlType))
                {
                    // Entry, picker and editor captions longer than 36 characters are shown
                    // without the material-style label.
                    if (control.Text != null && control.Text.Length > 36)
                        control.DisableMaterialLabel = true;
                }

                foreach (var dependant in control.ControlVisibilityDependents)
                {
                    // Looks up the control a dependency refers to, first in this form and then
                    // among the patient controls. An unresolved dependency keeps its raw value.
                    var dependsOn = controls.FirstOrDefault(o => o.ControlId == dependant.ControlId) ?? patientControls.FirstOrDefault(o => o.ControlId == dependant.ControlId);
                    if (dependsOn == null)
                        continue;

                    if (dependsOn.ControlType == TorretecControlType.Switch || dependsOn.ControlType == TorretecControlType.Toggle || dependsOn.ControlType == TorretecControlType.CheckBox)
                    {
                        // Normalizes the compared value for boolean controls: "1" and "true"
                        // become true, "0" and "false" become false, case-insensitively, and
                        // anything else, including an empty string, becomes null.
                        bool? boolValue = null;
                        if (dependant.Value != null && dependant.Value.ToString() != "")
                        {
                            var text = dependant.Value.ToString();
                            if (text == "1" || text == "0" || text.ToLower() == "true" || text.ToLower() == "false")
                                boolValue = text == "1" || text.ToLower() == "true";
                        }
                        dependant.Value = boolValue;
                    }

                    if ((dependant.Type == VisibilityDependentType.GreaterThan || dependant.Type == VisibilityDependentType.GreaterThanOrEqual || dependant.Type == VisibilityDependentType.LessThan || dependant.Type == VisibilityDependentType.LessThanOrEqual) && dependant.Value != null)
                    {
                        // Comparison dependencies need a number, so text that does not parse as a
                        // double becomes null.
                        dependant.Value = double.TryParse(dependant.Value.ToString(), out var number) ? number : (double?)null;
                    }
                }

                if (control.ValueType == TorretecValueType.Integer && control.DefaultValue != null)
                {
                    try
                    {
                        // An integer default of zero is cleared. If the value cannot be converted,
                        // the exception is swallowed and the value is kept.
                        var intValue = Convert.ToInt32(control.DefaultValue);
                        if (intValue == 0)
                            control.DefaultValue = null;
                    }
                    catch
                    {
                    }
                }
                else if (control.ValueType == TorretecValueType.Decimal && control.DefaultValue != null)
                {
                    try
                    {
                        var parsed = decimal.TryParse(control.DefaultValue.ToString(), out var decimalValue);
                        // A default of "0.0", or any text that parses to a zero decimal, is
                        // cleared.
                        if (control.DefaultValue.ToString() == "0.0" || parsed && (decimalValue == 0 || decimalValue == 0.0m))
                            control.DefaultValue = null;
                    }
                    catch (Exception)
                    {
                    }
                }

                if (control.ControlType == TorretecControlType.Switch || control.ControlType == TorretecControlType.Toggle || control.ControlType == TorretecControlType.CheckBox)
                {
                    if (control.DefaultValue != null)
                    {
                        // Only "1" and "0" are mapped to true and false; any other default value
                        // is kept as it is.
                        if (control.DefaultValue.ToString() == "1")
                            control.DefaultValue = true;
                        if (control.DefaultValue.ToString() == "0")
                            control.DefaultValue = false;
                    }
                }

                if (control.ValueType == TorretecValueType.Guid && control.DefaultValue != null)
                {
                    // A default that parses as a GUID is stored as a Guid; other text stays a
                    // string.
                    if (Guid.TryParse(control.DefaultValue.ToString(), out var guidValue))
                        control.DefaultValue = guidValue;
                }

                // A multi-instance control always starts with an empty collection of instances,
                // whatever default it was given.
                if (control.ControlType == TorretecControlType.MultiInstance)
                    control.DefaultValue = new ObservableCollection<MultiInstanceModel>();
            }

            // A form named "Wound Care", for example, gives the identifier "woundcareform", which
            // is compared with ParentName case-insensitively.
            var formIdentifier = (Name.Replace(" ", "") + "Form").ToLower();
            var excludedObjects = await _repo.Database.GetAllWithChildrenAsync<ExcludedObjectModel>(o => o.ParentName != null && o.ParentName.ToLower() == formIdentifier, true);
            // The user's project, organisation and app ids are passed to every exclusion check.
            var user = await _repo.Database.FindAsync<DBUser>(userId);
            var organisationIds = (await _repo.Database.Table<Organisation>().ToListAsync()).Select(o => o.Id).ToList();

            // Exclusion rules are applied to each top-level control and to its direct inner
            // controls. Excluded inner controls are dropped here, and excluded top-level controls
            // are dropped on return.
            foreach (var control in controls)
            {
                await ExcludedObjectModel.ProcessControl(control, excludedObjects, user.ProjectId, user.OrganisationId, user.AppId, organisationIds, _repo, controls, patientControls);
                if (control.InnerControls == null)
                    continue;

                foreach (var innerControl in control.InnerControls)
                {
                    await ExcludedObjectModel.ProcessControl(innerControl, excludedObjects, user.ProjectId, user.OrganisationId, user.AppId, organisationIds, _repo, controls, patientControls);
                }
                control.InnerControls = control.InnerControls.Where(o => o.Excluded != true).ToList();
            }

            // Returns a new list that leaves out every top-level control marked as excluded.
            return controls.Where(o => o.Excluded != true).ToList();
        }
    }
}
