/*
 * Runs a questionnaire group's background actions when their conditions hold, and turns the
 * group's items into form controls. HandleBackgroundQuestionnaireGroupActions filters the group's
 * actions and splits each method string into a name and a parameter. It evaluates dependant
 * conditions as groups of AND conditions joined by OR, using IsCustomDependant and
 * GetCustomDependantValueCalc or stored answers, then calls a function from the caller's
 * dictionary. GetControls first attaches lookup groups and their values from the database to the
 * property items, then builds one TorretecControl per property item with settings, lookup setup,
 * lookup values, default value and visibility dependants. The relation lists are read without null
 * checks, so they must be loaded before either method runs.
 */
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Repository;
using static Repository.Constants;
using Repository.Models;
using Repository.Query;
using Repository.Services;
using SQLite;
using SQLiteNetExtensions.Attributes;
using DorveLor.Providers.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CYVOVAN.Core.Models.Mobile
{
    public partial class QuestionnaireGroup : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// Child items linked by QuestionnaireGroupId, with every cascade operation enabled.
        /// GetControls reads them as the source of all controls.
        /// </summary>
        [OneToMany("QuestionnaireGroupId",
            CascadeOperations = CascadeOperation.All
        )]
        public List<QuestionnaireItem> QuestionnaireItems { get; set; }
        /// <summary>
        /// Child dependant rows linked by QuestionnaireGroupId, with every cascade operation
        /// enabled.
        /// </summary>
        [OneToMany("QuestionnaireGroupId",
            CascadeOperations = CascadeOperation.All
        )]
        public List<QuestionnaireDependant> QuestionnaireDependants { get; set; }
        /// <summary>
        /// Child rows linked by QuestionnaireGroupId, with every cascade operation enabled.
        /// </summary>
        [OneToMany("QuestionnaireGroupId",
            CascadeOperations = CascadeOperation.All
        )]
        public List<AppQuestionnaireGroup> AppQuestionnaireGroups { get; set; }
        /// <summary>
        /// Actions of this group, read by HandleBackgroundQuestionnaireGroupActions. Only those
        /// with ActionType 100 and a non-empty MobileMethod are treated as background actions.
        /// </summary>
        [OneToMany("QuestionnaireGroupId",
            CascadeOperations = CascadeOperation.All
        )]
        public List<QuestionnaireGroupAction> QuestionnaireGroupActions { get; set; }
        /// <summary>
        /// SQLite-Net does not map this list to a column, so it lives only in memory.
        /// </summary>
        [Ignore]
        public List<QuestionnaireGroupAnswer> QuestionnaireItemAnswers { get; set; }


        /// <returns>True when the group has no background actions; otherwise false.</returns>
        public async Task<bool> HandleBackgroundQuestionnaireGroupActions(IRepoService<SQLiteAsyncConnection> _repo, Guid userId,
            Dictionary<string, Func<object, Task<bool>>> contextFunctions, bool isPatientApp, Guid? consultationId, Guid? patientId)
        {
            // This filtered list also decides the return value, so an action counts even if its
            // method is not registered or its conditions fail.
            var backgroundActions = QuestionnaireGroupActions.Where(o => o.ActionType == 100 &&
                                                                         o.MobileMethod != null && o.MobileMethod != "").ToList();
            foreach (var action in backgroundActions)
            {
                // MobileMethod may carry one parameter after a pipe. For example, "Run|42" gives
                // method "Run" and extraParam "42". Without a pipe, the whole string is the method
                // and the parameter stays null. Only the first two parts are used.
                string method = action.MobileMethod;
                string extraParam = null;
                if (action.MobileMethod.Contains("|"))
                {
                    var split = action.MobileMethod.Split("|");
                    method = split[0];
                    extraParam = split[1];
                }

                // An action whose method name is not a key in contextFunctions is skipped
                // silently, with no condition checks and no database reads.
                if (!contextFunctions.ContainsKey(method)) continue;
                // Declared inside the loop, so this list is passed to LoadGroupAnswer for every
                // dependant of the current action and starts empty for the next action.
                List<Tuple<Guid?, Guid?, QuestionnaireGroupAnswer>> loadedData = new List<Tuple<Guid?, Guid?, QuestionnaireGroupAnswer>>();

                // This cache maps a property item id to its TypeId, so each property item is
                // queried at most once per action when the lookup finds a row.
                Dictionary<Guid, byte> loadedPropertyItemTypes = new Dictionary<Guid, byte>();
                // An action with no dependants runs unconditionally through the else branch below.
                if (action.Dependants != null && action.Dependants.Count > 0)
                {
                    // The patient and the consultation are loaded once per action. Each is null
                    // when its id is null or unmatched, and the custom checks treat a null patient
                    // as unmet.
                    var patient = await _repo.Database.Table<Patient>().Where(o => o.Id == patientId).FirstOrDefaultAsync();
                    var consultation = await _repo.Database.Table<Consultation>().Where(o => o.Id == consultationId).FirstOrDefaultAsync();
                    var groupsSatified = new List<bool>();
                    // Dependants that share a DependantGroupNumber must all hold, and the action
                    // runs if any group holds. For example, group 1 {PatientAgeLessThan 18,
                    // PatientGender female} and group 2 {IsSpApp} run the action for a young
                    // female patient or in the patient app.
                    foreach (var dependant in action.Dependants.GroupBy(o => o.DependantGroupNumber).Select(o => new
                    {
                        Key = o.Key, Dependants = o.ToList()
                    }).ToList())
                    {
                        //All these have  to be true
                        bool andSatisfied = true;
                        foreach (var grp in dependant.Dependants)
                        {
                            // After one failed condition, the rest of the group is skipped without
                            // any further queries.
                            if (!andSatisfied) continue;
                            // Custom types are judged from the patient, the consultation, the user
                            // or the app flag. Every other type is judged from a stored answer.
                            if (IsCustomDependant(grp.DependantType))
                            {
                                andSatisfied = await GetCustomDependantValueCalc(grp, patient, consultation, _repo, userId, isPatientApp);
                            }
                            else
                            {
                                // A non-custom dependant without DependantGroupId leaves
                                // andSatisfied unchanged, so it counts as met.
                                if (grp.DependantGroupId.HasValue)
                                {
                                    // A null result for the dependant's group makes this condition
                                    // fail.
                                    var data = await LoadGroupAnswer(_repo, patientId, consultationId, grp.DependantGroupId, loadedData);
                                    if (data == null) andSatisfied = false;
                                    else
                                    {
                                        // Without DependantItemPropertyItemId, the mere presence
                                        // of a group answer satisfies the condition.
                                        if (grp.DependantItemPropertyItemId.HasValue)
                                        {
                                            var answer =  data.QuestionnaireItemPropertyItemAnswers.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == grp.DependantItemPropertyItemId);
                                            if (answer == null) andSatisfied = false;
                                            else
                                            {
                                                // dataTypeId stays 0 when no property item row
                                                // matches. That miss is not cached, so the lookup
                                                // repeats for the next dependant with the same id.
                                                byte dataTypeId = 0;
                                                if (loadedPropertyItemTypes.ContainsKey(grp.DependantItemPropertyItemId.Value))
                                                    dataTypeId = loadedPropertyItemTypes[grp.DependantItemPropertyItemId.Value];
                                                else
                                                {
                                                    //Loads the first one only
                                                    var pi = await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(o => o.Id == grp.DependantItemPropertyItemId.Value)
                                                        .FirstOrDefaultAsync();
                                                    if (pi != null)
                                                    {
                                                        dataTypeId = pi.TypeId;
                                                        loadedPropertyItemTypes.Add(grp.DependantItemPropertyItemId.Value, dataTypeId);
                                                    }
                                                }

                                                // The comparison ignores case on both sides, so
                                                // "Yes" matches "yes". A null captured value equals
                                                // a null DependantValue, and that counts as met.
                                                object capturedValue = QuestionnaireGroupAnswer.GetValue(answer, GetValueType(dataTypeId));
                                                if (capturedValue?.ToString().ToLower() != grp.DependantValue?.ToLower())
                                                    andSatisfied = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Each dependant group adds exactly one result, whether met or not.
                        groupsSatified.Add(andSatisfied);
                    }

                    // When no dependant group is satisfied, this action is skipped and background
                    // actions later in the list still run.
                    if (!groupsSatified.Any(o => o)) continue;
                    // The function's bool result is ignored. Each call is awaited before the next
                    // action, so actions run in list order.
                    await contextFunctions[method].Invoke(extraParam);
                }
                else await contextFunctions[method].Invoke(extraParam);

                extraParam = null;
            }

            // Actions that were skipped, unregistered or unmet still count here, so such a group
            // returns false.
            return backgroundActions.Count == 0;
        }

        public async Task<List<TorretecControl>> GetControls(IRepoService<SQLiteAsyncConnection> _repo, Guid userId, List<TorretecControl> patientControls,
            Guid? projectId, FormBuilder formBuilder = null, ISelectedUser selectedUser = null, List<PermissionWithRights> permissions = null)
        {
            // The result is flat: one control per property item across all items, in item then
            // property item order.
            var control = new List<TorretecControl>();
            // A lookup group is stored under a local Id with the server's id in QuestionnaireLookupGroupId, and
            // its values (not stored with it) point at that local Id: both are joined to the property items here.
            foreach (var qi in QuestionnaireItems.SelectMany(o => o.QuestionnaireItemPropertyItems).Where(o => o.QuestionnaireLookupGroupId.HasValue))
            {
                // The lookup group is matched on the server id, and only a row with no project or
                // the given project qualifies. When none matches, the group is set to null and the
                // control later gets null lookup values.
                var serverGroupId = qi.QuestionnaireLookupGroupId.Value;
                qi.QuestionnaireLookupGroup = await _repo.Database.Table<QuestionnaireLookupGroup>()
                    .Where(o => o.QuestionnaireLookupGroupId == serverGroupId && (o.ProjectId == null || o.ProjectId == projectId)).FirstOrDefaultAsync();
                if (qi.QuestionnaireLookupGroup == null) continue;
                // Values are linked through the local Id of the group row, not through the server
                // id.
                var localGroupId = qi.QuestionnaireLookupGroup.Id;
                qi.QuestionnaireLookupGroup.QuestionnaireLookupValues = await _repo.Database.Table<QuestionnaireLookupValue>().Where(o => o.QuestionnaireLookupGroupId == localGroupId).ToListAsync();
            }
            // Items are ordered by Sequence, and their property items by their own Sequence, which
            // sets the order of the returned controls.
            foreach (var n in QuestionnaireItems.OrderBy(o => o.Sequence))
            {
                // Any failure is rethrown with the entity type name and the inner message.
                // Debug.Fail only acts in builds that define DEBUG.
                try
                {
                    foreach (var qi in n.QuestionnaireItemPropertyItems.OrderBy(o => o.Sequence))
                    {
                        bool required = false;
                        bool readOnly = false;
                        bool hidden = false;

                        // Only "required", "readOnly" and "hidden" with a parseable bool are read.
                        // An unparseable value keeps false, and a later duplicate setting
                        // overrides an earlier one.
                        foreach (var setting in qi.QuestionnaireItemPropertyItemSettings)
                        {
                            if (setting.Name == "required" && bool.TryParse(setting.Value, out var isRequired) == true)
                                required = isRequired;
                            if (setting.Name == "readOnly" && bool.TryParse(setting.Value, out var isReadOnly) == true)
                                readOnly = isReadOnly;
                            if (setting.Name == "hidden" && bool.TryParse(setting.Value, out var isHidden) == true)
                                hidden = isHidden;
                        }

                        // IsEnabled is always the inverse of readOnly, so a read-only setting also
                        // disables the control.
                        var propertyItemControl = new TorretecControl()
                        {
                            Id = qi.Id,
                            IsQiControl = true,
                            ControlType = (TorretecControlType)qi.TypeId,
                            // Dates are answered in DateValue, photos and signatures as cabinet documents, the rest as text.
                            ValueType = (TorretecControlType)qi.TypeId switch
                            {
                                TorretecControlType.DatePicker => TorretecValueType.DateTime,
                                TorretecControlType.ImageGallery or TorretecControlType.Signature => TorretecValueType.File,
                                _ => default
                            },
                            IsVisible = true,
                            Header = qi.Name,
                            Message = qi.Message,
                            IsRequired = required,
                            IsReadOnly = readOnly,
                            IsHidden = hidden,
                            IsEnabled = !readOnly,
                            LookupSetup = GetLookupSetup(qi, _repo, n.QuestionnaireItemPropertyItems.ToList(), projectId, selectedUser),
                            LookupValues = ProcessQuestionnaireLookupGroup(qi.QuestionnaireLookupGroup, _repo,
                                formBuilder?.CustomLookups),
                            Value = GetDefaultValue(qi.DefaultValue, (TorretecControlType) qi.TypeId, qi, userId),
                            VisibilityDependents = GetControlVisibilityDependants(qi, patientControls, permissions)
                        };
                        // One control is added per property item, even when it has no lookup setup
                        // or lookup values.
                        control.Add(propertyItemControl);
                    }

            
            }
            catch (Exception ex)
            {
                Debug.Fail("Loading RepoService.. " + Environment.NewLine + Environment.NewLine + ex.ToString());
                throw new Exception($"Entity: {GetType().Name} Please see the log for more details.. " + ex.Message, ex);
            }
        }


        return control;
    }
 
    /// <summary>
    /// Two placeholders are resolved, and only for matching control types. "{CurrentDate}" on a
    /// date or date-time picker gives DateTime.Now, and "{CurrentUserId}" on a LookupComboBox gives
    /// userId. On any other type the placeholder is returned as literal text, and other strings
    /// pass through unchanged.
    /// </summary>
    private object GetDefaultValue(string defaultValue, TorretecControlType torretecControlType, QuestionnaireItemPropertyItem consultationExamination = null, Guid? userId = null)
    {
        if (!string.IsNullOrEmpty(defaultValue))
        {
            if (defaultValue == "{CurrentDate}" && (torretecControlType == TorretecControlType.DatePicker ||
                                                    torretecControlType == TorretecControlType.DateTimePicker))
            {
                return DateTime.Now;
            }

            if (defaultValue == "{CurrentUserId}" && (torretecControlType == TorretecControlType.LookupComboBox))
            {
                return userId;
            }
        }

            // An empty default becomes null, so controls never receive an empty string as their
            // value.
            if (defaultValue == "") defaultValue = null;
            return defaultValue;
        }

        /// <summary>
        /// The first matching rule wins, in this order: a "medicineList" setting, then
        /// "medicineCategoryList", then "cascadeFrom", then lookup values that carry a
        /// ConsultationTypeId. Otherwise the result is null, meaning a plain lookup.
        /// </summary>
        private LookupSetup GetLookupSetup(QuestionnaireItemPropertyItem n, IRepoService<SQLiteAsyncConnection> _repo,
            List<QuestionnaireItemPropertyItem> questionnaireItems, Guid? projectId, ISelectedUser selectedUser)
        {
            bool filterByConsultationType = n.QuestionnaireLookupGroup?.QuestionnaireLookupValues?.Any(z => z.ConsultationTypeId != null) == true;
            if (n.QuestionnaireItemPropertyItemSettings.Any(o => o.Name == "medicineList"))
            {
                // The medicine picker cascades from the first sibling property item that has a
                // "medicineCategoryList" setting. With no such sibling, CascadeBindingControlId
                // becomes null.
                var medicineCategoryId = questionnaireItems.FirstOrDefault(q => q.QuestionnaireItemPropertyItemSettings.Any(i => i.Name == "medicineCategoryList"))?.Id;
                return new LookupSetup()
                {
                    GetInitialValue = async (picker, val) =>
                    {
                        // Only the value "CurrentId" is resolved, through the selected user's
                        // data. Any other initial value yields null.
                        if (val == "CurrentId")
                        {
                            var medicineId = await Repository.Services.MedicineBindableSource.GetAppMedicineLookupId(_repo, projectId, selectedUser?.Data);
                            return medicineId;
                        }
                        return null;
                    },
                    OnItemChanged = async (picker, obj) =>
                    {
                        // The selected id must be a Guid string, because new Guid throws
                        // otherwise. The found medicine, or null, is passed on as UserData.
                        var medicine = await _repo.Database.FindAsync<Medicine>(new Guid(obj));
                        return new ControlLookup()
                        {
                            UserData = medicine
                        };
                    },
                    OnFilter = async (popup, filter, bindingVal) =>
                    {
                        // bindingVal carries the value of the bound category control and must
                        // parse as a Guid.
                        var categoryId = new Guid(bindingVal);
                        return await Repository.Services.MedicineBindableSource.GetMedicineLookups(filter,
                        _repo, projectId, categoryId);
                    },
                    InitialFilterLoad = true,
                    CascadeBindingControlId = medicineCategoryId?.ToString()
                };
            }
            else if (n.QuestionnaireItemPropertyItemSettings.Any(o => o.Name == "medicineCategoryList"))
            {
                var medicineId = questionnaireItems.FirstOrDefault(q => q.QuestionnaireItemPropertyItemSettings.Any(i => i.Name == "medicineList"))?.Id;
                // The category picker sets no CascadeBindingControlId, so it acts as the parent
                // that the medicine picker follows.
                return new LookupSetup()
                {
                    GetInitialValue = async (picker, val) =>
                    {
                        if (val == "CurrentId")
                        {
                            var medicineCategoryId = await Repository.Services.MedicineBindableSource.GetAppMedicineCategoryLookupId(_repo, projectId, selectedUser?.Data);
                            return medicineCategoryId;
                        }
                        return null;
                    },
                    OnFilter = async (popup, filter, val) =>
                    {
                        // The bound value is ignored, and only the typed filter narrows the
                        // categories.
                        return await Repository.Services.MedicineBindableSource.GetMedicineCategoryLookups(filter,
                           _repo);
                    },
                    InitialFilterLoad = true,
                };
            }
            else if (n.QuestionnaireItemPropertyItemSettings.Any(o => o.Name == "cascadeFrom"))
            {
                // The setting value should be a Guid. If it does not parse, medicineCategoryId is
                // Guid.Empty, and that value is used both in the filter and as the binding id.
                string cascadeFrom = n.QuestionnaireItemPropertyItemSettings
                    .FirstOrDefault(o => o.Name == "cascadeFrom").Value;
                Guid.TryParse(cascadeFrom, out var medicineCategoryId);

                return new LookupSetup()
                {
                    GetInitialValue = async (picker, val) =>
                    {
                        // This cascade never pre-selects a value.
                        return null;
                    },
                    OnFilter = async (popup, filter, val) =>
                    {
                        // The project category row for this project and category supplies the Id
                        // passed as the single parameter to the GetCategoryItems procedure call
                        // built below.
                        var projectCategory = await _repo.Database.Table<ProjectCategory>()
                               .Where(o => o.ProjectId == projectId && o.CategoryId == medicineCategoryId)
                               .FirstOrDefaultAsync();

                        // projectCategory is null when no row matches the project and category,
                        // and an empty list is then returned.
                        if (projectCategory == null) return new List<ControlLookup>();
                        var p1 = SqliteExtensions.SQLiteParameter("p1", projectCategory.Id);
                        var sp = $"[{SQL.SP.GetCategoryItems}]({p1})";

                        var lookups = await _repo.Database.QueryAsync<ControlLookup>(sp);
                        // Category rows are dropped, so only item rows reach the picker.
                        return lookups?.Where(r => r.IsCategory == false)?.ToList();
                    },
                    InitialFilterLoad = true,
                    CascadeBindingControlId = medicineCategoryId.ToString()
                };
            }
            else if (n.QuestionnaireLookupGroup?.QuestionnaireLookupValues?.Any(z => z.ConsultationTypeId != null) == true)
            {
                //typically for cascasing based on consultation type
                string contol = Repository.Constants.FixedControlIds.ConsultationTypeId;
                // This lookup follows the fixed consultation type control, so its options change
                // with the chosen consultation type.
                return new LookupSetup()
                {
                    GetInitialValue = async (picker, val) =>
                    {
                        // With an empty binding, the first ConsultationType with StatusTypeId 12
                        // becomes the initial selection, if one exists.
                        if (val == Guid.Empty.ToString())
                        {
                            var cons = await _repo.Database.FindAsync<ConsultationType>(o => o.StatusTypeId == 12);
                            if (cons != null) return new ControlLookup(cons.Id.ToString(), cons.Name);
                        }
                        return null;
                    },
                    OnFilter = async (popup, filter, bindingVal) =>
                    {
                        // A row matches on project and on a name containing the filter. It must
                        // also either point at the bound consultation type directly or have lookup
                        // values that reference it. Results are ordered by Sequence.
                        var res = await _repo.Database.Table<ConsultationType>()
                            .Where(o => o.ProjectId == projectId && o.Name.ToLower().Contains(filter) &&
                                        (o.ConsultationTypeId == new Guid(bindingVal) ||
                                         (o.QuestionnaireGroupLookupType.QuestionnaireLookupValues != null &&
                                          o.QuestionnaireGroupLookupType.QuestionnaireLookupValues.Any(
                                              z => z.ConsultationTypeId == new Guid(bindingVal)))))
                            .OrderBy(o => o.Sequence).ToListAsync();
                        List<ControlLookup> items = new List<ControlLookup>();
                        foreach (var lk in res)
                        {
                            items.Add(new ControlLookup()
                            {
                                Header = lk.Name,
                                Id = lk.Id.ToString(),
                            });
                        }

                        return items;
                    },
                    InitialFilterLoad = true,
                    CascadeBindingControlId = contol,
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null group gives null. A non-default group with no values takes its list from
        /// customLookups by lookup type id, or an empty list when no entry exists. Otherwise the
        /// values are ordered by Sequence and mapped with their server QuestionnaireLookupValueId
        /// as the id. A default group whose values are null also gives null.
        /// </summary>
        private List<ControlLookup> ProcessQuestionnaireLookupGroup(QuestionnaireLookupGroup questionnaireLookupGroup, IRepoService<SQLiteAsyncConnection> repo, Dictionary<Guid, List<ControlLookup>> customLookups)
        {
            if (questionnaireLookupGroup == null) return null;
            else if ((questionnaireLookupGroup?.QuestionnaireLookupValues == null || (questionnaireLookupGroup != null && questionnaireLookupGroup.QuestionnaireLookupValues.Count == 0)) &&
                     questionnaireLookupGroup.QuestionnaireLookupTypeId != Repository.Constants.QuestionnaireLookupTypes.Default)
            {
                if (customLookups == null || !customLookups.ContainsKey(questionnaireLookupGroup.QuestionnaireLookupTypeId))
                    return new List<ControlLookup>();
                else return customLookups[questionnaireLookupGroup.QuestionnaireLookupTypeId];
            }
            else return questionnaireLookupGroup?.QuestionnaireLookupValues?.OrderBy(o => o.Sequence)
                 .Select(o => new ControlLookup(o.QuestionnaireLookupValueId.ToString(), o.Name, false)).Distinct().ToList();
        }

        /// <summary>
        /// Builds one entry per dependant of the property item. If building an entry throws, for
        /// example when DependantGroupNumber is null or the JSON is malformed, that dependant is
        /// dropped silently.
        /// </summary>
        private List<ControlVisibilityDependent> GetControlVisibilityDependants(QuestionnaireItemPropertyItem n, List<TorretecControl> patientControls, List<PermissionWithRights> permissionWithRights)
        {
            List<ControlVisibilityDependent> visibilityDependents = new List<ControlVisibilityDependent>();
            foreach (var QuestionnaireDependant in n.QuestionnaireDependants)
            {
                try
                {
                    ControlVisibilityDependent dependent = new ControlVisibilityDependent()
                    {
                        ControlId = GetCustomDependantControlId(QuestionnaireDependant, patientControls),
                        Type = GetTorretecVisibilityDependentType(QuestionnaireDependant.DependantType),
                        Value = QuestionnaireDependant.DependantValue?.ToLower(),
                        FormId = QuestionnaireDependant.DependantGroupId,
                        DependantType =
                            (DependantType) QuestionnaireDependant.QuestionnaireDependantType,
                        DependentGroup = (int) QuestionnaireDependant.DependantGroupNumber.Value,
                        QuestionValue = QuestionnaireDependant.QuestionValue
                    };
                    // A DependantValue of "Sum" overrides the mapped type with SumOfControl.
                    if (QuestionnaireDependant.DependantValue == "Sum")
                    {
                        dependent.Type = VisibilityDependentType.SumOfControl;
                    }

                    // Permission dependants carry the caller's permissions as JSON in
                    // QuestionValue. Without permissions, QuestionValue keeps the dependant's own
                    // value.
                    if (dependent.Type == VisibilityDependentType.PermissionControl)
                    {
                        if (permissionWithRights != null)
                        {
                            dependent.QuestionValue = JsonConvert.SerializeObject(permissionWithRights);
                        }
                    }

                    // For these four types, DependantValue holds JSON, and it is parsed into the
                    // calculation model that matches the type.
                    if (dependent.Type == VisibilityDependentType.PointCalc ||
                       dependent.Type == VisibilityDependentType.BasedOnPoints ||
                       dependent.Type == VisibilityDependentType.CountPositive ||
                       dependent.Type == VisibilityDependentType.CountPositiveOnChange)
                    {
                       if (dependent.Type == VisibilityDependentType.PointCalc)
                            dependent.PointCalcs = JsonConvert.DeserializeObject<DependentCalcTestPointCalc>(QuestionnaireDependant.DependantValue).Items;
                        if (dependent.Type == VisibilityDependentType.BasedOnPoints)
                        {
                          var calc = JsonConvert.DeserializeObject<DependentCalcTestBasedOnPoints>(QuestionnaireDependant.DependantValue);
                            dependent.BasedOnPoints = new Torretec.Common.FormBuilder.Models.BasedOnPoints()
                            {
                                Ids = calc.Items,
                                Points = calc.Points,
                                Type = calc.Type
                            };
                        }

                        if (dependent.Type == VisibilityDependentType.CountPositive)
                        {
                            var calc = JsonConvert.DeserializeObject<DependentCalcCountPositives>(QuestionnaireDependant.DependantValue);
                            dependent.CountPositive = new Torretec.Common.FormBuilder.Models.CountPositives()
                            {
                                Ids = calc.Items,
                                Value = calc.Value,
                                Count = calc.Count,
                                Type = calc.Type
                            };
                        }

                        if (dependent.Type == VisibilityDependentType.CountPositiveOnChange)
                        {
                            var calc = JsonConvert.DeserializeObject<DependentCalcCountPositivesOnChange>(QuestionnaireDependant.DependantValue);
                            dependent.CountPositivesOnChange = new Torretec.Common.FormBuilder.Models.CountPositivesOnChange()
                            {
                                Items = calc.Items,
                                Count = calc.Count,
                                Type = calc.Type
                            };
                        }
                    }

                    // Mapped dependants replace QuestionValue with the dependant's own property
                    // item id, or null when it has none.
                    if (dependent.Type == VisibilityDependentType.MappedPropertyItemId)
                    {
                        dependent.QuestionValue = QuestionnaireDependant.QuestionnaireItemPropertyItemId?.ToString();
                    }

                    // A BMI dependant driven by Weight or Height is left out of the list when
                    // SetValue is true.
                    if (dependent.SetValue)
                    {
                        //Temp. fix until I make a more flexible patient measurements set
                        if (QuestionnaireDependant.QuestionValue == "BMI" &&
                            (QuestionnaireDependant.DependantValue == "Weight" ||
                             QuestionnaireDependant.DependantValue == "Height"))
                            continue;
                    }

                    visibilityDependents.Add(dependent);
                }
                catch (Exception)
                {

                }
            }

            return visibilityDependents;
        }

        /// <summary>
        /// The match is exact and case-sensitive against seven names, and the list is rebuilt on
        /// every call. SaveTriggered is listed, but GetCustomDependantValueCalc has no branch for
        /// it, so it evaluates as met.
        /// </summary>
        private static bool IsCustomDependant(string dependantType)
        {
            List<string> customList =
                new List<string>()
                {
                    "PatientAgeLessThan",
                    "PatientAgeMoreThan",
                    "PatientGender",
                    "ProjectId",
                    "IsSpApp",
                    "WorkflowId",
                    "SaveTriggered"
                };
            return customList.Contains(dependantType);
        }

        /// <summary>
        /// Starts from true, so any type without its own branch counts as met.
        /// </summary>
        private static async Task<bool> GetCustomDependantValueCalc(QuestionnaireDependant o, Patient patient, Consultation consultation,
            IRepoService<SQLiteAsyncConnection> _repo, Guid? userId, bool isPatientApp)
        {
            bool andSatisfied = true;
            Guid? customControlId = o.DependantItemPropertyItemId;
            if (o.DependantType == "PatientAgeLessThan")
            {
                if (patient != null)
                {
                    // A null age, a missing patient or an unparseable value fails the check. For
                    // example, age 10 with value "18" passes, and age 18 with value "18" fails.
                    if (int.TryParse(o.DependantValue, out int age) && patient.Age < age && patient.Age != null)
                        andSatisfied = true;
                    else andSatisfied = false;
                }
                else andSatisfied = false;
            }
            else if (o.DependantType == "PatientAgeMoreThan")
            {
                if (patient != null)
                {
                    if (int.TryParse(o.DependantValue, out int age) && patient.Age > age && patient.Age != null) andSatisfied = true;
                    else andSatisfied = false;
                }
                else andSatisfied = false;
            }
            else if (o.DependantType == "PatientGender")
            {
                if (patient != null)
                {
                    if (patient.Gender?.ToString()?.ToLower() != o.DependantValue?.ToLower()) andSatisfied = false;
                }
                else andSatisfied = false;
            }
            else if (o.DependantType == "ProjectId")
            {
                // The user row is found by userId, and its ProjectId is compared with the value as
                // text, ignoring case.
                var dbUser = await _repo.Database.FindAsync<DBUser>(userId);
                andSatisfied = dbUser.ProjectId.ToString().ToLower() == o.DependantValue?.ToLower();
            }
            else if (o.DependantType == "IsSpApp")
            {
                // Met only when the caller reports the patient app.
                andSatisfied = isPatientApp;
            }
            else if (o.DependantType?.ToLower() == nameof(Repository.Constants.FixedControlIds.WorkflowId).ToLower())
            {
                // An unparseable workflow value leaves the condition satisfied. When no
                // consultation was found, the condition is not met.
                if (int.TryParse(o.DependantValue, out int wf))
                    andSatisfied = consultation?.WorkFlowId == wf;
            }
            return andSatisfied;
        }

        /// <summary>
        /// Maps custom types to fixed control ids, so visibility rules watch the age, gender,
        /// project, app, workflow, save or consultation type control. Other types use
        /// DependantItemPropertyItemId, and Guid.Empty is returned when neither applies.
        /// </summary>
        private Guid GetCustomDependantControlId(QuestionnaireDependant o, List<TorretecControl> patientControls)
        {
            Guid? customControlId = o.DependantItemPropertyItemId;

            if (o.DependantType == "PatientAgeLessThan")
                customControlId = Repository.Constants.FixedControlIds.Age;
            else if (o.DependantType == "PatientAgeMoreThan")
                customControlId = Repository.Constants.FixedControlIds.Age;
            else if (o.DependantType == "PatientGender")
                customControlId = Repository.Constants.FixedControlIds.Gender;
            else if (o.DependantType == "ProjectId")
                customControlId = new Guid(Repository.Constants.FixedControlIds.ProjectId);
            else if (o.DependantType == "IsSpApp")
                customControlId = new Guid(FixedControlIds.IsSpApp);
            else if (o.DependantType?.ToLower() == nameof(Repository.Constants.FixedControlIds.WorkflowId).ToLower())
                customControlId = new Guid(Repository.Constants.FixedControlIds.WorkflowId);
            else if (o.DependantType?.ToLower() == nameof(Repository.Constants.FixedControlIds.SaveTriggered).ToLower())
                customControlId = new Guid(FixedControlIds.SaveTriggered);
            else if (o.DependantType?.ToLower() == nameof(Repository.Constants.FixedControlIds.ConsultationTypeId).ToLower())
                customControlId = new Guid(Repository.Constants.FixedControlIds.ConsultationTypeId);

            return customControlId != null ? customControlId.Value : Guid.Empty;
        }
    }   
}
