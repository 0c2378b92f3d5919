/*
 * Supplies the pick lists and display names for questionnaire lookup controls by reading lookup
 * tables from the local SQLite database, and loads cached questionnaire group answers. The two
 * search methods serve a search popup: each reads the chosen consultation type from the form's
 * control values when filterByConsultationType is set, finds the parent or group to search under,
 * and returns at most 100 name-ordered matches as ControlLookup entries. The two Get methods turn
 * a stored id back into its name for display, using the current view model's form as context and
 * returning an empty string when the row is missing or belongs to a different consultation type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torretec.Common.Formbuiler.Controls;
using Torretec.Common.Formbuiler.Pages;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Interfaces;
using static Repository.Constants;
using SQLite;
using Torretec.Common.Formbuiler.ViewModels;
using SQLiteNetExtensions.Attributes;
using Xamarin.Forms;

namespace CYVOVAN.Core.Models.Mobile
{
    public partial class QuestionnaireGroup : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// Runs two queries: first the parent links under the selected parent value, then the
        /// lookup values those links point to, filtered by the typed text, project and consultation
        /// type.
        /// </summary>
        public async Task<List<ControlLookup>> LookupQuestionnaireLookupValuesAsync(DynamicSearchPopup picker, string newVal)
        {
            List<QuestionnaireLookupValueParents> questionnaireLookupValueParents;
            List<QuestionnaireLookupValue> results;
            // If no bound parent is found, or its value does not parse, parentId stays Guid.Empty,
            // so only links stored with an empty parent id match at the first query.
            var parentId = Guid.Empty;
            var consultationTypeId = (Guid?)null;
            if (filterByConsultationType)
            {
                if (picker.MainContext is ITorretecFormBuilderContext context)
                {
                    // The key check comes before the indexer so that a form without a consultation
                    // type control leaves consultationTypeId null, which turns the consultation
                    // filter off.
                    if (context.ControlValues.ContainsKey(FixedControlIds.ConsultationTypeId) && context.ControlValues[FixedControlIds.ConsultationTypeId] != null)
                    {
                        var cId = Guid.Empty;
                        if (Guid.TryParse(context.ControlValues[FixedControlIds.ConsultationTypeId].ToString(), out cId))
                            consultationTypeId = cId;
                    }
                }
            }

            if (picker.FromBindingContext is DynamicBindablePicker dynamicBindablePicker)
            {
                // Builds the control id of the bound parent by swapping this control's own
                // ControlId text inside BindingControlId for medicineCategoryId; that id is then
                // used as the key into the form's control values.
                var bindingId = dynamicBindablePicker.TorretecControl.BindingControlId.Replace(dynamicBindablePicker.TorretecControl.ControlId.ToString(), medicineCategoryId.ToString());
                object bindingIdValue = null;
                if(picker.MainContext.ControlValues.ContainsKey(bindingId))
                    bindingIdValue = picker.MainContext.ControlValues[bindingId];
                if (bindingIdValue != null)
                    Guid.TryParse(bindingIdValue.ToString(), out parentId);
            }

            questionnaireLookupValueParents = await _repo.Database.Table<QuestionnaireLookupValueParents>().Where(o => o.QuestionnaireLookupValueParentId == parentId).ToListAsync();
            // Distinct keeps the Contains list short when several parent links point to the same
            // lookup value.
            var questionnaireLookupValueParentIds = questionnaireLookupValueParents.Select(o => o.QuestionnaireLookupValueId).Distinct().ToList();
            // A null or empty newVal matches every name; otherwise the match is a case-insensitive
            // substring. Rows with no ProjectId or no ConsultationTypeId count as shared and pass
            // those filters. Take(100) is applied after sorting by name, so the first 100 names
            // alphabetically are kept.
            results = await _repo.Database.Table<QuestionnaireLookupValue>().Where(z => questionnaireLookupValueParentIds.Contains(z.QuestionnaireLookupValueId)
                   && (newVal == null || newVal == "" || z.Name.ToLower().Contains(newVal.ToLower()))
                   && (z.ProjectId == null || z.ProjectId == projectId)
                   && (consultationTypeId == null || consultationTypeId == z.ConsultationTypeId || z.ConsultationTypeId == null)
            ).OrderBy(o => o.Name).Take(100).ToListAsync();

            // Rows that share both id and name, such as copies stored for different consultation
            // types, are merged into one entry, so the picker shows each value once.
            return results.GroupBy(o => new { o.QuestionnaireLookupValueId, o.Name }).OrderBy(o => o.Key.Name).Select(o => new ControlLookup(o.Key.QuestionnaireLookupValueId.ToString(), o.Key.Name, false)).ToList();
        }

        public async Task<string> GetQuestionnaireLookupValueAsync(Guid lookupId)
        {
            Guid? consultationTypeId = (Guid?)null;
            if (filterByConsultationType)
            {
                // The view model's questionnaire form, when it has one, replaces the view model as
                // the source of control values, because the consultation type is held by the form.
                var d = ViewModelService.GetContext();
                if (d is ITorretecFormBuilderContext context)
                {
                    if (d is QuestionnaireDependantViewModel questionnaireDependantViewModel)
                    {
                      if (questionnaireDependantViewModel.questionnaireForm != null)
                      {
                        context = questionnaireDependantViewModel.questionnaireForm;
                      }
                    } else if (d is QuestionnaireViewModel questionnaireViewModel)
                    {
                        if (questionnaireViewModel.Initialiser != null && questionnaireViewModel.Initialiser is QuestionnaireFormBase questionnaireFormBase)
                        {
                            context = questionnaireFormBase.questionnaireForm;
                        }
                    }
                    
                    if (context.ControlValues.ContainsKey(FixedControlIds.ConsultationTypeId) && context.ControlValues[FixedControlIds.ConsultationTypeId] != null)
                    {
                        var cId = Guid.Empty;
                        if (Guid.TryParse(context.ControlValues[FixedControlIds.ConsultationTypeId].ToString(), out cId))
                            consultationTypeId = cId;
                    }
                }
            }
            // Looks the row up by id alone; the consultation type is checked afterwards so that a
            // row of another type gives an empty name rather than a null.
            var qlk = await  _repo.Database.Table<QuestionnaireLookupValue>().Where(o => o.QuestionnaireLookupValueId == lookupId).FirstOrDefaultAsync();
            if(qlk == null)
                 return "";

            // This matches the search, which also accepts rows with no consultation type. With
            // filtering off, or no consultation type chosen, any row is accepted.
            if(consultationTypeId != null && qlk.ConsultationTypeId != null && qlk.ConsultationTypeId != consultationTypeId)
                 return "";
            
            return qlk.Name;
        }

        /// <summary>
        /// Works like the parent-based search, but lists the values of every group attached to the
        /// lookup value behind the picker. Each result is keyed by the group value's own Id.
        /// </summary>
        public async Task<List<ControlLookup>> LookupQuestionnaireLookupValuesGroupByAsync(DynamicSearchPopup picker, string newVal)
        {
            var lookupValueGroupIds = new List<Guid>();
            Guid? consultationTypeId = (Guid?)null;
            if (filterByConsultationType)
            {
                if (picker.MainContext is ITorretecFormBuilderContext context)
                {
                    if (context.ControlValues.ContainsKey(FixedControlIds.ConsultationTypeId) && context.ControlValues[FixedControlIds.ConsultationTypeId] != null)
                    {
                        var cId = Guid.Empty;
                        if (Guid.TryParse(context.ControlValues[FixedControlIds.ConsultationTypeId].ToString(), out cId))
                            consultationTypeId = cId;
                    }
                }
            }
            // lookupId stays Guid.Empty unless the picker's data source is a lookup value marked
            // as a group, and a null IsGroup counts as false. With an empty id, only groups stored
            // against Guid.Empty are searched.
            var lookupId = Guid.Empty;
            if (picker.FromBindingContext is DynamicBindablePicker dynamicBindablePicker)
            {
                if (dynamicBindablePicker.DataSource is QuestionnaireLookupValue questionnaireLookupValue)
                {
                    if (questionnaireLookupValue.IsGroup.GetValueOrDefault())
                        lookupId = questionnaireLookupValue.QuestionnaireLookupValueId;
                }
            }
            var lookupValueGroups = await _repo.Database.Table<QuestionnaireLookupValueGroup>().Where(o => o.QuestionnaireLookupValueId == lookupId).ToListAsync();
            lookupValueGroupIds.AddRange(lookupValueGroups.Select(o => o.Id).ToList());
            // Applies the same text, project and consultation type rules and the same 100-row cap
            // as the parent-based search.
            var lookupValueGroupValues = await _repo.Database.Table<QuestionnaireLookupValueGroupValue>().Where(z => lookupValueGroupIds.Contains(z.QuestionnaireLookupValueGroupId)
                                         && (newVal == null || newVal == "" || z.Name.ToLower().Contains(newVal.ToLower()))
                                         && (z.ProjectId == null || z.ProjectId == projectId)
                                         && (consultationTypeId == null || consultationTypeId == z.ConsultationTypeId || z.ConsultationTypeId == null)
            ).OrderBy(o => o.Name).Take(100).ToListAsync();

            // Unlike the parent-based search, duplicate names are not merged here, because each
            // group value has its own Id.
            return lookupValueGroupValues.Select(o => new ControlLookup(o.Id.ToString(), o.Name, false)).ToList();
        }

        public async Task<string> GetQuestionnaireLookupValueGroupAsync(Guid lookupId)
        {
            Guid? consultationTypeId = (Guid?)null;
            if (filterByConsultationType)
            {
                // The context is resolved from the current view model in the same way as in
                // GetQuestionnaireLookupValueAsync.
                var d = ViewModelService.GetContext();
                if (d is ITorretecFormBuilderContext context)
                {
                    if (d is QuestionnaireDependantViewModel questionnaireDependantViewModel)
                    {
                        if (questionnaireDependantViewModel.questionnaireForm != null)
                        {
                            context = questionnaireDependantViewModel.questionnaireForm;
                        }
                    } else if (d is QuestionnaireViewModel questionnaireViewModel)
                    {
                        if (questionnaireViewModel.Initialiser != null && questionnaireViewModel.Initialiser is QuestionnaireFormBase questionnaireFormBase)
                        {
                            context = questionnaireFormBase.questionnaireForm;
                        }
                    }

                    
                    if (context.ControlValues.ContainsKey(FixedControlIds.ConsultationTypeId) && context.ControlValues[FixedControlIds.ConsultationTypeId] != null)
                    {
                        var cId = Guid.Empty;
                        if (Guid.TryParse(context.ControlValues[FixedControlIds.ConsultationTypeId].ToString(), out cId))
                            consultationTypeId = cId;
                    }
                }
            }
            // The same consultation type check applies here as in
            // GetQuestionnaireLookupValueAsync.
            var qlk = await _repo.Database.Table<QuestionnaireLookupValueGroupValue>().Where(o => o.Id == lookupId).FirstOrDefaultAsync();
            if (qlk == null)
                return "";

            if (consultationTypeId != null && qlk.ConsultationTypeId != null && qlk.ConsultationTypeId != consultationTypeId)
                return "";

            return qlk.Name;
        }

        /// <summary>
        /// Returns the answer for a dependant group, using the loaded list as a cache shared by the
        /// caller across calls. The _repo parameter is used instead of any field of the same name.
        /// </summary>
        public async Task<QuestionnaireGroupAnswer> GetWithChildrenAsync(IRepoService<SQLiteAsyncConnection> _repo, Guid? patientId, Guid? consultationId, Guid? dependantGroupId, List<Tuple<Guid?, Guid?, QuestionnaireGroupAnswer>> loaded)
        {
            // The cache key is consultationId and dependantGroupId only; patientId is not part of
            // it, so one list should serve one patient.
            var lqga = loaded.FirstOrDefault(o => o.Item1 == consultationId && o.Item2 == dependantGroupId);
            if (lqga == null)
            {
                // A row matches when it has the given consultation, or when it has no consultation
                // and belongs to the patient; with both present, whichever comes first is taken.
                // The true argument loads child rows recursively.
                var qga = (await _repo.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(o => ((consultationId != null && o.ConsultationId == consultationId) || (o.ConsultationId == null && o.PartyId == patientId)) && o.QuestionnaireGroupId == dependantGroupId, true)).FirstOrDefault();
                // A null result is cached as well, so a group with no answer is not queried again
                // for the same key.
                lqga = new Tuple<Guid?, Guid?, QuestionnaireGroupAnswer>(consultationId, dependantGroupId, qga);
                loaded.Add(lqga);
            }

            return lqga.Item3;
        }

    }
}
