/*
 * Translates stored questionnaire metadata into form-builder settings and decides which
 * questionnaire categories and groups a patient should see. Small mappers turn numeric item type
 * ids into value and control types, text operators into visibility rules, caption settings into a
 * two-option lookup, and margin strings into a Thickness. PopulateExtraFormData and
 * GetExcludedBasedOnDependants both read a patient's latest saved group answers through
 * LoadGroupAnswer. They then compare or copy those values, using GetValueType to read each stored
 * answer in the right form. Both static methods rely only on the repository they are passed and on
 * their own local caches.
 */
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Repository.Models.ViewModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CYVOVAN.Core.Models.Mobile
{
    public partial class QuestionnaireGroup : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// Builds the two options of a yes/no style dropdown, with "no" first and "yes" second,
        /// using the caption as both text and value. Type 16 defaults to Positive/Negative, type 11
        /// to Findings/Normal, and any other type to Yes/No. A "yesCaption" or "noCaption" setting
        /// overrides the default whatever the type. For example, type 11 with only a noCaption
        /// setting of "Clear" gives the options Clear and Findings.
        /// </summary>
        private List<ControlLookup> GetCustomControlLookups(QuestionnaireItemPropertyItem n, List<QuestionnaireItemPropertyItemSetting> questionnaireItemPropertyItemSettings)
        {
            var yesCaption = "Yes";
            var noCaption = "No";
            if (n.TypeId == 16)
            {
                yesCaption = "Positive";
                noCaption = "Negative";
            }
            if (n.TypeId == 11)
            {
                yesCaption = "Findings";
                noCaption = "Normal";
            }
            // Only the first setting with a matching name is used. A missing setting, or one whose
            // Value is null, keeps the default chosen above.
            yesCaption = questionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "yesCaption")?.Value ?? yesCaption;
            noCaption = questionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "noCaption")?.Value ?? noCaption;
            return new List<ControlLookup>() { new ControlLookup(noCaption, noCaption, false), 
                new ControlLookup(yesCaption, yesCaption, false) };
        }

        /// <summary>
        /// Maps a stored item type id to the kind of value its answer holds, and
        /// QuestionnaireGroupAnswer.GetValue uses that kind to read the answer. Any id not listed,
        /// including ids with no matching item, falls back to String. The ids here only partly
        /// match the ids in GetTorretecControlType. For example, 6 reads as DateTime but is shown
        /// as a Label, and 100 gets a DatePicker control but a String value.
        /// </summary>
        public static TorretecValueType GetValueType(byte typeId)
        {
            switch (typeId)
            {
                case 0:
                case 5:
                case 7:
                case 202:
                    return TorretecValueType.String;

                case 1:
                case 4:
                case 9:
                    return TorretecValueType.Number;

                case 2:
                case 8:
                    return TorretecValueType.Bool;

                case 3:
                case 10:
                    return TorretecValueType.ListItem;

                case 6:
                    return TorretecValueType.DateTime;

                case 13:
                case 101:
                case 102:
                case 103:
                    return TorretecValueType.Date;

                // Types 11 and 16 are the two-option dropdowns built by GetCustomControlLookups,
                // so their answers are read as booleans.
                case 11:
                case 16:
                    return TorretecValueType.Bool;

                case 12:
                case 201:
                    return TorretecValueType.File;
            }
            return TorretecValueType.String;
        }

        /// <summary>
        /// Turns the operator text stored on a dependant into a visibility rule, matching the text
        /// exactly and with case. Several named checks reuse plain comparisons: PatientAgeLessThan
        /// and BPFormatValid become LessThan, PatientAgeMoreThan becomes GreaterThan, and
        /// PatientGender and ProjectId become Equals. Any text not listed, including null, becomes
        /// Equals.
        /// </summary>
        private VisibilityDependentType GetTorretecVisibilityDependentType(string dependantType)
        {
            switch (dependantType)
            {
                case "=": return VisibilityDependentType.Equals;
                case ">": return VisibilityDependentType.GreaterThan;
                case "<": return VisibilityDependentType.LessThan;
                case ">=": return VisibilityDependentType.GreaterThanOrEquals;
                case "<=": return VisibilityDependentType.LessThanOrEquals;
                case "<>": return VisibilityDependentType.NotEqual;
                case "CONTAINS": return VisibilityDependentType.Contains;
                case "!CONTAINS": return VisibilityDependentType.NotContains;
                case "EqualsPropertyItem": return VisibilityDependentType.EqualsPropertyItem;
                case "NotEqualsPropertyItem": return VisibilityDependentType.NotEqualsPropertyItem;
                case "BPFormatValid": return VisibilityDependentType.LessThan;
                case "PatientAgeLessThan": return VisibilityDependentType.LessThan;
                case "PatientAgeMoreThan": return VisibilityDependentType.GreaterThan;
                case "PatientGender": return VisibilityDependentType.Equals;
                case "ProjectId": return VisibilityDependentType.Equals;
                case "SetValue": return VisibilityDependentType.SetValue;
                case "CalculatePointsAfterSave": return VisibilityDependentType.CalculatePointsAfterSave;
                case "TotalPointsAfterSave": return VisibilityDependentType.TotalPointsAfterSave;
                case "CountPositiveAfterSave": return VisibilityDependentType.CountPositiveAfterSave;
                case "HasAnyPermissions": return VisibilityDependentType.HasAnyPermissions;
                case "CountPositive": return VisibilityDependentType.CountPositive;
                case "IncrementFieldChange": return VisibilityDependentType.IncrementFieldOnChange;
                default: return VisibilityDependentType.Equals;
            }
        }

        /// <summary>
        /// Chooses the control that renders an item from its type id. Ids not listed fall through
        /// to an HTML control. The class name is only looked at in that fallback case.
        /// </summary>
        private TorretecControlType GetTorretecControlType(byte typeId, string className)
        {
            switch (typeId)
            {
                case 0:
                case 1:
                case 6:
                case 111:
                    return TorretecControlType.Label;
                case 7:
                    return TorretecControlType.TextEntry;
                case 8:
                    return TorretecControlType.Dropdown;
                case 2:
                    return TorretecControlType.Checkbox;
                case 3:
                    return TorretecControlType.ListView;
                case 100:
                case 101:
                    return TorretecControlType.DatePicker;
                case 102:
                case 103:
                    return TorretecControlType.TimePicker;
                case 11:
                case 16:
                    return TorretecControlType.Dropdown;
                case 12:
                    return TorretecControlType.FileControl;
                case 18:
                    return TorretecControlType.SignatureCapture;
                case 14:
                    return TorretecControlType.Signature;
                case 110:
                    return TorretecControlType.Heading;
                case 10:
                    return TorretecControlType.CheckboxList;
                case 201:
                    return TorretecControlType.Camera;
                case 202:
                    return TorretecControlType.Image;
                case 205:
                    return TorretecControlType.Signature;
                case 206:
                    return TorretecControlType.Drawing;
                default:
                    // The class name is lower-cased before matching, so "Long-Text" also counts,
                    // and a null class name gives HTMLControl. For example, type 4 with class
                    // "note LONG-TEXT" gives HTMLControlLongText, and type 9 with no class gives
                    // HTMLControl.
                    if (className?.ToLower().Contains("long-text") == true)
                        return TorretecControlType.HTMLControlLongText;
                    return TorretecControlType.HTMLControl;
            }
        }
        /// <summary>
        /// Fills DependentGroupData on each visibility dependent that points at another
        /// questionnaire group, so rules can check answers saved in that group. It works in two
        /// passes. The first pass collects the control ids referenced across all dependents and
        /// loads their type ids in one query. The second pass loads each referenced group's latest
        /// answer and copies in the values. Errors on a single dependent are caught so the rest
        /// still run, and the method returns true in every case, including a null form.
        /// </summary>
        public static async Task<bool> PopulateExtraFormData(IRepoService<SQLiteAsyncConnection> _repo, Guid? patientId, Guid? consultationId, FormBuilder formBuilder, Guid? currentGroupId)
        {
            try
            {
                var formDataLoaded = new List<Tuple<Guid?, Guid?, QuestionnaireGroupAnswer>>();
                List<Guid> controlIds = new List<Guid>();
                if (formBuilder == null || formBuilder.Controls == null) return true;
                // Covers the top-level controls plus the InnerControls of any that have them, one
                // level deep. Union also drops a control that appears both at the top level and as
                // an inner control.
                var allControls = formBuilder.Controls.Union(formBuilder.Controls?.Where(o => o.InnerControls != null)?.SelectMany(o => o.InnerControls)).ToList();
                foreach (var control in allControls)
                {
                    if (control.ControlVisibilityDependents != null)
                    {
                        foreach (var dep in control.ControlVisibilityDependents?.Where(o => o.FormId.HasValue))
                        {
                            // Dependents on the group being edited are left out, because only
                            // answers saved for other groups are loaded here.
                            if (dep.FormId == currentGroupId) continue;
                            controlIds.Add(dep.ControlId);
                            
                        }

                    }
                }


                // A single query maps each referenced item id to its type id. The second pass then
                // looks type ids up here instead of querying once per answer.
                var loadedPropertyItemTypes = (await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(o => controlIds.Contains(o.Id)).ToListAsync()).ToDictionary(o => o.Id, i => i.TypeId);

                foreach (var control in allControls)
                {
                    if (control.ControlVisibilityDependents != null)
                    {
                        foreach (var dep in control.ControlVisibilityDependents?.Where(o => o.FormId.HasValue))
                        {
                            try
                            {
                                if (dep.FormId == currentGroupId) continue;
                                // The patient's latest answer for the dependent's form is fetched,
                                // and without a patientId this is always null.
                                var groupAnswer = await LoadGroupAnswer(_repo, patientId, consultationId, dep.FormId, formDataLoaded);
                                // The dictionary is reset before the null check, so a dependent
                                // whose group has no saved answer ends up with an empty dictionary
                                // rather than old data.
                                dep.DependentGroupData = new Dictionary<string, object>();
                                if (groupAnswer == null || groupAnswer.QuestionnaireItemPropertyItemAnswers == null) continue;
                                // The copied answers are those for any control referenced by any
                                // dependent on the form, not just this dependent's own control.
                                // Each is keyed by the lower-case item id string.
                                var answers = groupAnswer.QuestionnaireItemPropertyItemAnswers.Where(o => controlIds.Contains(o.QuestionnaireItemPropertyItemId))
                                    .ToList();
                                foreach (var answer in answers)
                                    dep.DependentGroupData.Add(answer.QuestionnaireItemPropertyItemId.ToString().ToLower(),
                                        QuestionnaireGroupAnswer.GetValue(answer, GetValueType(loadedPropertyItemTypes[answer.QuestionnaireItemPropertyItemId])));
                            }
                            catch (Exception e)
                            {
                                System.Diagnostics.Debugger.Break();
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debugger.Break();
                return true;
            }
        }

        /// <summary>
        /// Decides which categories and which groups to hide, using the same rule for both. A key's
        /// dependants are split by DependantGroupNumber. Every condition within one number must
        /// hold (AND), and at least one number must hold (OR), or the key is excluded. For example,
        /// dependants {1: A true, B false; 2: C true} give [false, true], so the key stays. A key
        /// whose list is empty produces no results and is therefore excluded. Item type ids are
        /// cached in loadedPropertyItemTypes across both loops.
        /// </summary>
        public static async Task<ExcludeBasedOnDependants> GetExcludedBasedOnDependants(IRepoService<SQLiteAsyncConnection> _repo, 
            List<SeperateQuestionnaireCategories> seperateQuestionnaireCategories,
            Dictionary<Guid, List<QuestionnaireDependant>> seperateQuestionnaireCategoriesDependants,
            Dictionary<Guid, List<QuestionnaireDependant>> seperateQuestionnaireGroupDependants,
            Guid? patientId, Guid? consultationId, Guid? userId, bool isPatientApp)
        {
            List<Guid> excludeCategories = new List<Guid>();
            List<Guid> excludeGroups = new List<Guid>();
            Patient patient= null;
            Consultation consultation = null;
            List<Tuple<Guid?, Guid?, QuestionnaireGroupAnswer>> loadedData = new List<Tuple<Guid?, Guid?, QuestionnaireGroupAnswer>>();
            Dictionary<Guid, byte> loadedPropertyItemTypes = new Dictionary<Guid, byte>();
            // The patient is loaded only when an id is given, and it is passed to the custom
            // dependant checks.
            if (patientId.HasValue)
            {

                patient = await _repo.Database.Table<Patient>().FirstOrDefaultAsync(o => o.Id == patientId);
            }
            // Null dictionaries are swapped for empty ones, so the loops below simply exclude
            // nothing.
            if (seperateQuestionnaireCategoriesDependants == null) seperateQuestionnaireCategoriesDependants = new Dictionary<Guid, List<QuestionnaireDependant>>();
            if (seperateQuestionnaireGroupDependants == null) seperateQuestionnaireGroupDependants = new Dictionary<Guid, List<QuestionnaireDependant>>();

            foreach (var catDependant in seperateQuestionnaireCategoriesDependants)
            {
                var groupsSatified = new List<bool>();
                foreach (var dependant in catDependant.Value.GroupBy(o => o.DependantGroupNumber)
                    .Select(o => new { DependantGroupNumber = o.Key, Dependants = o.ToList() }).ToList())
                {
                    bool andSatisfied = true;
                    foreach (var grp in dependant.Dependants)
                    {
                        // Once a condition in this number has failed, the rest are skipped, so no
                        // custom checks or database reads are made for them.
                        if (!andSatisfied) { }
                        else if (IsCustomDependant(grp.DependantType))
                        {
                            // Custom dependant types are judged wholly by
                            // GetCustomDependantValueCalc, and its result replaces the running
                            // value.
                            andSatisfied = await GetCustomDependantValueCalc(grp, patient, consultation, _repo, userId, isPatientApp);
                        }
                        else
                        {
                            // A standard dependant with no DependantGroupId, or with a saved group
                            // answer but no DependantItemPropertyItemId, adds no condition and
                            // counts as met.
                            if (grp.DependantGroupId.HasValue)
                            {
                                var data = await LoadGroupAnswer(_repo, patientId, consultationId, grp.DependantGroupId, loadedData);
                                if (data == null) andSatisfied = false;
                                else
                                {
                                    if (grp.DependantItemPropertyItemId.HasValue)
                                    {
                                        // The first answer in the group for the referenced item is
                                        // used. Having no answer for that item fails the
                                        // condition.
                                        var answer = data.QuestionnaireItemPropertyItemAnswers.FirstOrDefault(o =>
                                            o.QuestionnaireItemPropertyItemId == grp.DependantItemPropertyItemId);
                                        if (answer == null) andSatisfied = false;
                                        else
                                        {
                                            // If the item cannot be found its type stays 0, which
                                            // GetValueType reads as String. Only found items are
                                            // cached, so a missing item is looked up again the
                                            // next time.
                                            byte dataTypeId = 0;
                                            if (loadedPropertyItemTypes.ContainsKey(grp.DependantItemPropertyItemId.Value))
                                                dataTypeId = loadedPropertyItemTypes[grp.DependantItemPropertyItemId.Value];
                                            else
                                            {
                                                var pi = await _repo.Database.Table<QuestionnaireItemPropertyItem>()
                                                    .Where(o => o.Id == grp.DependantItemPropertyItemId.Value).FirstOrDefaultAsync();
                                                if (pi != null)
                                                {
                                                    dataTypeId = pi.TypeId;
                                                    loadedPropertyItemTypes.Add(grp.DependantItemPropertyItemId.Value, dataTypeId);
                                                }
                                            }
                                            var capturedValue = QuestionnaireGroupAnswer.GetValue(answer, GetValueType(dataTypeId)); ;
                                            // The comparison ignores case and is made on strings,
                                            // whatever the DependantType says. For example, a Bool
                                            // answer of true renders as "True", lower-cases to
                                            // "true", and matches a DependantValue of "TRUE". A
                                            // null captured value matches only a null
                                            // DependantValue.
                                            if (capturedValue?.ToString().ToLower() != grp.DependantValue?.ToLower())
                                                andSatisfied = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    groupsSatified.Add(andSatisfied);
                }
                // The key is hidden only when no dependant group number was fully satisfied.
                if (!groupsSatified.Any(o => o)) excludeCategories.Add(catDependant.Key);
            }
            // Repeats the category logic exactly, but for group-level dependants, and shares the
            // same answer and type caches.
            foreach (var grpDependant in seperateQuestionnaireGroupDependants)
            {
                var groupsSatified = new List<bool>();
                foreach (var dependant in grpDependant.Value.GroupBy(o => o.DependantGroupNumber)
                    .Select(o => new { DependantGroupNumber = o.Key, Dependants = o.ToList() }).ToList())
                {
                    bool andSatisfied = true;
                    foreach (var grp in dependant.Dependants)
                    {
                        if (!andSatisfied) { }
                        else if (IsCustomDependant(grp.DependantType))
                        {
                            andSatisfied = await GetCustomDependantValueCalc(grp, patient, consultation, _repo, userId, isPatientApp);
                        }
                        else
                        {
                            if (grp.DependantGroupId.HasValue)
                            {
                                var data = await LoadGroupAnswer(_repo, patientId, consultationId, grp.DependantGroupId, loadedData);
                                if (data == null) andSatisfied = false;
                                else
                                {
                                    if (grp.DependantItemPropertyItemId.HasValue)
                                    {
                                        var answer = data.QuestionnaireItemPropertyItemAnswers.FirstOrDefault(o =>
                                            o.QuestionnaireItemPropertyItemId == grp.DependantItemPropertyItemId);
                                        if (answer == null) andSatisfied = false;
                                        else
                                        {
                                            byte dataTypeId = 0;
                                            if (loadedPropertyItemTypes.ContainsKey(grp.DependantItemPropertyItemId.Value))
                                                dataTypeId = loadedPropertyItemTypes[grp.DependantItemPropertyItemId.Value];
                                            else
                                            {
                                                var pi = await _repo.Database.Table<QuestionnaireItemPropertyItem>()
                                                    .Where(o => o.Id == grp.DependantItemPropertyItemId.Value).FirstOrDefaultAsync();
                                                if (pi != null)
                                                {
                                                    dataTypeId = pi.TypeId;
                                                    loadedPropertyItemTypes.Add(grp.DependantItemPropertyItemId.Value, dataTypeId);
                                                }
                                            }
                                            var capturedValue = QuestionnaireGroupAnswer.GetValue(answer, GetValueType(dataTypeId)); ;
                                            if (capturedValue?.ToString().ToLower() != grp.DependantValue?.ToLower())
                                                andSatisfied = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    groupsSatified.Add(andSatisfied);
                }
                // Group keys are excluded on the same terms as categories above.
                if (!groupsSatified.Any(o => o)) excludeGroups.Add(grpDependant.Key);
            }
            return new ExcludeBasedOnDependants() { CategoryIds = excludeCategories, GroupIds = excludeGroups };
        }
        /// <summary>
        /// Returns the patient's most recent answer for a questionnaire group, ordered by
        /// Datestamp, or null when there is no patientId or no saved answer. If the answer's item
        /// answers are not filled in yet, they are loaded from their own table and attached to the
        /// returned object.
        /// </summary>
        private async static Task<QuestionnaireGroupAnswer> LoadGroupAnswer(IRepoService<SQLiteAsyncConnection> _repo, Guid? patientId, Guid? consultationId, 
            Guid? dependantGroupId, List<Tuple<Guid?, Guid?, QuestionnaireGroupAnswer>> loaded)
        {
                if (patientId.HasValue)
                {
                    var answer = await _repo.Database.Table<QuestionnaireGroupAnswer>()
                                    .Where(o => o.PartyId == patientId && o.QuestionnaireGroupId == dependantGroupId)
                                    .OrderByDescending(o => o.Datestamp).FirstOrDefaultAsync();
                    if (answer != null)
                    {
                        if (answer.QuestionnaireItemPropertyItemAnswers == null)
                        {
                            // After this step the item answers are never null on a returned
                            // answer, though the list may be empty. Callers iterate it without a
                            // further null check.
                            answer.QuestionnaireItemPropertyItemAnswers = (await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>()
                                    .Where(o => o.QuestionnaireGroupAnswerId == answer.Id).ToListAsync()).ToList();
                        }
                    }
                    return answer;
                }
            return null;
        }

        /// <summary>
        /// Parses comma-separated margins into a Thickness. One number sets all four sides, two set
        /// horizontal then vertical, and four set left, top, right, bottom. Any other count, any
        /// empty or null text, or any part that fails to parse gives null. For example, "5,10"
        /// gives Thickness(5, 10), and "1,2,3" gives null.
        /// </summary>
        private Thickness? GetThickness(string thickness)
        {
            if (string.IsNullOrEmpty(thickness)) return null;
            try
            {
                var split = thickness.Split(",").ToList();
                if (split.Count == 1)
                {
                    // TryParse uses the current culture, so text such as "1.5" can parse
                    // differently on devices that use a comma as the decimal separator.
                    if (double.TryParse(split[0], out double val1))
                    {
                        return new Thickness(val1);
                    }
                }
                else if (split.Count == 2)
                {
                    if (double.TryParse(split[0], out double val1) && double.TryParse(split[1], out double val2))
                    {
                        return new Thickness(val1, val2);
                    }
                }
                else if (split.Count == 4)
                {
                    if (double.TryParse(split[0], out double val1) &&
                        double.TryParse(split[1], out double val2) &&
                        double.TryParse(split[2], out double val3) &&
                        double.TryParse(split[3], out double val4))
                    {
                        return new Thickness(val1, val2, val3, val4);
                    }
                }
            }
            catch
            {
                // Any exception during parsing is treated the same as invalid text and yields no
                // thickness.
                return null;
            }
            return null;
        }
      
    }
}
