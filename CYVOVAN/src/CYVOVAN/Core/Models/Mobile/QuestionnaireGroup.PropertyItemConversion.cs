using DorveLor.Providers.Interfaces;
using Torretec.Common;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Represents a group of questionnaires.
    /// </summary>
    public partial class QuestionnaireGroup : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// A method that converts a QuestionnaireItemPropertyItem to a TorretecControl.
        /// </summary>
        /// <param name="ConsultationExamination">
        /// The QuestionnaireItemPropertyItem object to be converted to a TorretecControl object.
        /// </param>
        /// <param name="item">
        /// The QuestionnaireItem object that contains the questionnaire item property item.
        /// </param>
        /// <returns>
        /// A TorretecControl object that has been converted from the QuestionnaireItemPropertyItem object.
        /// </returns>
        private Torretec.Common.FormBuilder.Models.TorretecControl ConvertControl(QuestionnaireItem item, QuestionnaireItemPropertyItem ConsultationExamination, IRepoService<SQLiteAsyncConnection> _repo, DorveLor.Providers.Interfaces.ISelectedUser selectedUser, System.Collections.Generic.Dictionary<Guid, List<ControlLookup>> customLookups, Guid ?projectId, Guid userId, List<TorretecControl> patientControls, List<PermissionWithRights> permissions)
        {
            // CustomSettings keeps the first value for each setting Name on one item, as the
            // single-value properties below do via FirstOrDefault.
            return new TorretecControl
            {
                DateSetup = ConsultationExamination.QuestionnaireItemPropertyItemSettings.Any(o => o.Name == "showSetCurrentTime") ? new DateSetup { ShowSetCurrentDateTime = true } : null,
                CustomSettings = ConsultationExamination.QuestionnaireItemPropertyItemSettings.GroupBy(o => o.Name).ToDictionary(g => g.Key, g => g.First().Value),
                MinValueMessage = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "minValueMessage")?.Value,
                MaxValueMessage = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "maxValueMessage")?.Value,
                Pattern = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "pattern")?.Value,
                MinValue = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "minValue")?.Value,
                MaxValue = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "maxValue")?.Value,
                Hint = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "hint")?.Value,
                Prefix = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "prefix")?.Value,
                Postfix = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(o => o.Name == "postfix")?.Value,
                IsReadonly = ConsultationExamination.QuestionnaireItemPropertyItemSettings.Any(o => o.Name == "readOnly"),
                IsDisabled = ConsultationExamination.QuestionnaireItemPropertyItemSettings.Any(o => o.Name == "disabled"),
                DisableMaterialLabel = ConsultationExamination.QuestionnaireItemPropertyItemSettings.Any(o => o.Name == "disableMaterialLabel"),
                ControlId = ConsultationExamination.Id,
                ControlType = GetTorretecControlType(ConsultationExamination.TypeId, ConsultationExamination.ClassName),
                BackgroundColor = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(q => q.Name == "hexBackgroundColor")?.Value,
                TextColor = ConsultationExamination.QuestionnaireItemPropertyItemSettings.FirstOrDefault(q => q.Name == "hexTextColor")?.Value,
                Text = ConsultationExamination.TypeId == (int)SupportedControlTypes.Label ? (item.Name ?? "") : item.Name,
                DefaultValue = GetDefaultValue(ConsultationExamination.DefaultValue, GetTorretecControlType(ConsultationExamination.TypeId, ConsultationExamination.ClassName), ConsultationExamination, userId),
                GroupName = item.GroupName,
                FormIdentifier = $"{this.Name.Replace(" ", "")}Form",
                ControlVisibilityDependents = GetControlVisibilityDependants(ConsultationExamination, patientControls, permissions),
                ValueType = GetValueType(ConsultationExamination.TypeId),
                IsRequired = ConsultationExamination.Compulsory,
                ClassName = item.ClassName,
                Actions = ConsultationExamination.TypeId != (int)SupportedControlTypes.Button ? null : new List<Func<TorretecControl, ITorretecFormBuilderContext, bool>>()
                {
                        new Func<TorretecControl, ITorretecFormBuilderContext, bool>((control, context) =>
                        {
                                // The checks run in a fixed order, and the first dependant value
                                // found decides the single context function called, so a button
                                // with both "CloseConsultation" and "NavPatientHome" dependants
                                // only closes the consultation. A null dependants list makes the
                                // ?. yield null, and "== true" turns that into false so the chain
                                // moves on to the next check.
                                if (ConsultationExamination.QuestionnaireDependants?.Any(p =>
                                p.QuestionValue == "ConvertScreeningToConsultation") == true)
                                {
                                        // Each call is guarded with ContainsKey, so when the
                                        // context has not registered the named function this
                                        // branch simply does nothing. The function is invoked with
                                        // a null argument.
                                        if (context.ContextFunctions.ContainsKey("RequestVirtualConsultation"))
                                                context.ContextFunctions["RequestVirtualConsultation"](null);
                                }
                                else if (ConsultationExamination.QuestionnaireDependants?.Any(p =>
                                p.QuestionValue == "RequestVirtualConsultation") == true)
                                {
                                        // Reached only when no dependant asks for screening
                                        // conversion; it invokes the same
                                        // "RequestVirtualConsultation" function as the branch
                                        // above, so either dependant value leads to one virtual
                                        // consultation request.
                                        if (context.ContextFunctions.ContainsKey("RequestVirtualConsultation"))
                                                context.ContextFunctions["RequestVirtualConsultation"](null);
                                }
                                else if (ConsultationExamination.QuestionnaireDependants?.Any(p =>
                                p.QuestionValue == "CloseConsultation") == true)
                                {
                                        // Closing is checked before both completion variants, so a
                                        // button that carries close and complete dependants
                                        // together only closes.
                                        if (context.ContextFunctions.ContainsKey("CloseConsultation"))
                                                context.ContextFunctions["CloseConsultation"](null);
                                }
                                else if (ConsultationExamination.QuestionnaireDependants?.Any(p =>
                                p.QuestionValue == "CompleteConsultation") == true)
                                {
                                        // The foreground and background completion variants are
                                        // separate context functions; when both values are
                                        // present, this foreground one wins and the background
                                        // branch below is skipped.
                                        if (context.ContextFunctions.ContainsKey("CompleteConsultation"))
                                                context.ContextFunctions["CompleteConsultation"](null);
                                }
                                else if (ConsultationExamination.QuestionnaireDependants?.Any(p =>
                                p.QuestionValue == "CompleteConsultationBackground") == true)
                                {
                                        // Reached only when none of the request, close or
                                        // foreground completion values matched.
                                        if (context.ContextFunctions.ContainsKey("CompleteConsultationBackground"))
                                                context.ContextFunctions["CompleteConsultationBackground"](null);
                                }
                                else if (ConsultationExamination.QuestionnaireDependants?.Any(p =>
                                p.QuestionValue == "NavPatientHome") == true)
                                {
                                        // Last in the chain: navigation to the patient home runs
                                        // only when none of the consultation values above matched.
                                        if (context.ContextFunctions.ContainsKey("NavPatientHome"))
                                                context.ContextFunctions["NavPatientHome"](null);
                                }

                                // This loop runs after the chain whatever the chain matched, once
                                // for each "openDigitalCabinet" setting. A single button can
                                // therefore trigger one consultation function and also open one or
                                // more cabinets.
                                foreach (var ss in ConsultationExamination.QuestionnaireItemPropertyItemSettings.Where(o => o.Name == "openDigitalCabinet"))
                                {
                                        // Each setting's Value is parsed with the Guid string
                                        // constructor, which throws FormatException for text that
                                        // is not a GUID and ArgumentNullException for null. When
                                        // no "OpenDigitalCabinet" function is registered, nothing
                                        // is parsed.
                                        if(context.ContextFunctions.ContainsKey("OpenDigitalCabinet"))
                                                context.ContextFunctions["OpenDigitalCabinet"](new Guid(ss.Value));
                                }


                                // The action reports true on every path, whether or not any
                                // context function was found and invoked.
                                return true;
                             })
                },
                LookupSetup = GetLookupSetup(ConsultationExamination, _repo, this.QuestionnaireItems.SelectMany(q => q.QuestionnaireItemPropertyItems).ToList(), projectId, selectedUser),
                InnerControls = ConsultationExamination.Nested == null ? null : ConsultationExamination.Nested.Select(n => new TorretecControl
                {
                    CustomSettings = n.QuestionnaireItemPropertyItemSettings.GroupBy(o => o.Name).ToDictionary(g => g.Key, g => g.First().Value),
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
                    ControlType = GetTorretecControlType(n.TypeId, n.ClassName),
                    Text = n.TypeId == (int)SupportedControlTypes.Label ? (item.Name ?? "") : item.Name,
                    DefaultValue = GetDefaultValue(n.DefaultValue, GetTorretecControlType(n.TypeId, n.ClassName), n, userId),
                    GroupName = item.GroupName,
                    FormIdentifier = $"{this.Name.Replace(" ", "")}Form",
                    ControlVisibilityDependents = GetControlVisibilityDependants(n, patientControls, permissions),
                    ValueType = GetValueType(n.TypeId),
                    IsRequired = n.Compulsory,
                    ClassName = n.ClassName,
                    LookupSetup = GetLookupSetup(n, _repo, ConsultationExamination.Nested, projectId, selectedUser),
                    ControlLookups = GetTorretecControlType(n.TypeId, n.ClassName) == TorretecControlType.MultiSelect ? GetCustomControlLookups(n, n.QuestionnaireItemPropertyItemSettings) : ProcessQuestionnaireLookupGroup(n.QuestionnaireLookupGroup, _repo, customLookups)
                }).ToList(),
                ControlLookups = GetTorretecControlType(ConsultationExamination.TypeId, ConsultationExamination.ClassName) == TorretecControlType.MultiSelect ? GetCustomControlLookups(ConsultationExamination, ConsultationExamination.QuestionnaireItemPropertyItemSettings) : ProcessQuestionnaireLookupGroup(ConsultationExamination.QuestionnaireLookupGroup, _repo, customLookups)
            };
        }

        /// <summary>
        /// Checks whether a control belongs to one of the multiple instance controls.
        /// </summary>
        private bool IsMultiInstanceControl(TorretecControl o, List<Tuple<Guid, List<Guid>>> multiInstannceControls)
        {
            // Only the first element of each tuple, the instance control id, is compared; the Guid
            // list in Item2 plays no part. With tuples (A, [x, y]) and (B, []), a control whose id
            // is A or B matches, while one whose id is x does not. The id list is rebuilt on every
            // call, so each check costs time in proportion to the number of tuples.
            return multiInstannceControls.Select(z => z.Item1).ToList().Contains(o.ControlId);
        }

        /// <summary>
        /// Gets the required group setting and the control type of a questionnaire item property item.
        /// </summary>
        private (Guid Id, string RequiredGroup, TorretecControlType ControlType) GetRequiredGroup(QuestionnaireItem qi, QuestionnaireItemPropertyItem qipi)
        {
            // The tuple pairs the property item id with its "requiredGroup" setting value and the
            // control type from GetTorretecControlType. The value is null when that setting is
            // absent, and the first one listed when it repeats.
            return (qipi.Id, qipi.QuestionnaireItemPropertyItemSettings.Where(s => s.Name == "requiredGroup").FirstOrDefault()?.Value, GetTorretecControlType(qipi.TypeId, qipi.ClassName));
        }

        /// <summary>
        /// Checks whether a questionnaire item is another instance of the given item.
        /// </summary>
        private static bool IsOtherInstanceOf(QuestionnaireItem o, QuestionnaireItem item)
        {
            // An item counts as another instance when its InstanceGroupId points to item.Id. The
            // second test excludes item itself even when its InstanceGroupId equals its own Id.
            // With item.Id = G, an item with InstanceGroupId G and Id H matches, while item itself
            // (Id G) does not.
            return o.InstanceGroupId == item.Id && o.Id != item.Id;
        }

        /// <summary>
        /// Checks whether a lookup group is the one referenced by the given lookup.
        /// </summary>
        private static bool MatchesLookupGroup(QuestionnaireLookupGroup o, QuestionnaireItemPropertyItem lookup)
        {
            // Matching uses QuestionnaireLookupGroupId alone, so any lookup group record carrying
            // the id referenced by the property item is selected.
            return o.QuestionnaireLookupGroupId == lookup.QuestionnaireLookupGroupId;
        }

        /// <summary>
        /// Checks whether a questionnaire item has a class and shares the group of the given item.
        /// </summary>
        private static bool IsSameClassGroup(QuestionnaireItem z, QuestionnaireItem o)
        {
            // Both conditions must hold. An item with no ClassName never matches, even in the same
            // group, and an item with a ClassName in another GroupName does not match either. Only
            // z's ClassName is tested; o supplies just the group, so o's own ClassName has no
            // effect on the result.
            return z.ClassName != null && z.GroupName == o.GroupName;
        }
    }
}
