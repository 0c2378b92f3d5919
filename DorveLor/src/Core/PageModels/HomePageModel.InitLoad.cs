/*
 * Loads, from the local database, the lookup data the home page works from and stores each result
 * in a property of this partial class for its other members. It gathers the selected project's
 * consultation types, the separate-form categories joined to their groups, the dependants of those
 * categories and groups, active workflows, single-instance groups, form-identifier settings and
 * ordered consultation types. AppConsultationTypes is filled first because most later queries
 * filter on it. The method ends by setting InitLoaded and, if ReloadPending is set, calling
 * ViewLoaded, so a view load asked for before the data was ready still runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common;
using Torretec.Interfaces;
using Repository;
using Repository.Models.ViewModels;
using Xamarin.Forms;
using Repository.Models;
using Object = System.Object;

namespace DorveLor.Core.PageModels
{
    public partial class HomePageModel : FreshBasePageModel
    {
        // Category type of the patient's own forms (QuestionnaireCategory.TypeId 4) and the workflow
        // id left out of the active ones (23), as SpPatientHomePageModel.InitLoad filters them.
        private enum RTYPE : byte { EXTERNAL = 4 }
        private enum WORKFLOWS { COMPLETE = 23 }

        public async Task InitLoad()
        {
            // Must run first: the queries for categories and consultation types filter on this
            // list. If the project has no rows, the list is empty and those queries return
            // nothing.
            AppConsultationTypes = (await _repo.Database.Table<AppConsultationType>().Where(o => o.AppId == App.SelectedProjectId).ToListAsync()).Select(o => o.ConsultationTypeId).ToList();

            var consultationTypeQuestionnaireCategories = await _repo.Database.Table<ConsultationTypeQuestionnaireCategory>().Where(o => AppConsultationTypes.Contains(o.ConsultationTypeId)).ToListAsync();

            var questionnaireCategories = await _repo.Database.Table<QuestionnaireCategory>().ToListAsync();

            // Gives one key per consultation type with at least one linked category, true when any
            // linked category has TypeId 3. For example, a type linked to categories with TypeIds
            // 1 and 3 maps to true, and a type with no linked categories gets no key.
            QuestionnaireCategories = (from ct in consultationTypeQuestionnaireCategories
                
                                       join cat in questionnaireCategories on ct.QuestionnaireCategoryId equals cat.Id
                                       select new QuestionnaireCategories(ct.ConsultationTypeId, cat.TypeId)).GroupBy(o => o.ConsultationTypeId).ToDictionary(o => o.Key, i => i.Any(q => q.TypeId == 3));

            //get all the above but only for seperate forms, then seperate them by group.
            var consultationTypeQuestionnaireCategoriesSeperateQuestionnaireCategories = await _repo.Database.Table<ConsultationTypeQuestionnaireCategory>().Where(o => AppConsultationTypes.Contains(o.ConsultationTypeId)).ToListAsync();
            // In a patient app this keeps categories whose TypeId is not EXTERNAL, otherwise only
            // EXTERNAL ones. Both cases also need a MobileGroupHeader that is neither null nor
            // empty.
            var questionnaireCategoriesSeperateQuestionnaireCategories = await _repo.Database.Table<QuestionnaireCategory>().Where(o => (_patientCreds.IsPatientApp && o.TypeId != (byte)RTYPE.EXTERNAL || !_patientCreds.IsPatientApp && o.TypeId == (byte)RTYPE.EXTERNAL) && o.MobileGroupHeader != null && o.MobileGroupHeader != "").ToListAsync();

            var consultationTypeQuestionnaireCategoryQuestionnaireCategory = consultationTypeQuestionnaireCategoriesSeperateQuestionnaireCategories.Join(questionnaireCategoriesSeperateQuestionnaireCategories, ct => ct.QuestionnaireCategoryId, cat => cat.Id, (ct, cat) => new { ct, cat });

            var questionnaireGroups = await _repo.Database.Table<QuestionnaireGroup>().ToListAsync();
            // Both joins are inner, so there is one entry per consultation type, category and
            // group combination, and categories with no group are dropped. The second header falls
            // back to the group's Name when the group's MobileGroupHeader is null or empty.
            SeperateQuestionnaireCategories = consultationTypeQuestionnaireCategoryQuestionnaireCategory.Join(questionnaireGroups, a => a.ct.QuestionnaireCategoryId, grp => grp.QuestionnaireCategoryId, (a, grp) => new SeperateQuestionnaireCategories(mobileGroupHeader: a.cat.MobileGroupHeader, mobileGroupHeader2: string.IsNullOrEmpty(grp.MobileGroupHeader) ? grp.Name : grp.MobileGroupHeader, sequence: a.cat.Sequence, grp: grp, cat: a.cat, consultationTypeId: a.ct.ConsultationTypeId)).ToList();

            // Stays empty for every other project, which skips the lookup of custom add-patient
            // groups.
            var hasConvertToPatientForms = new List<Guid?>();

            if (App.SelectedProjectId == new Guid("FF0DA93D-9206-4B43-AC8F-4FCFA24CEC2A"))
            {
                hasConvertToPatientForms = (await _repo.Database.Table<QuestionnaireDependant>().Where(o => o.QuestionValue == "ConvertToPatient").ToListAsync()).Select(o => o.QuestionnaireItemPropertyItemId).ToList();

            }

            if (hasConvertToPatientForms.Count > 0)
            {
                // Follows the matched property items to their questionnaire items and then to
                // those items' group ids. CustomAddPatientGroups is only assigned when matches
                // exist, so otherwise it keeps its previous value.
                var convertToPatientFormsItemIds = (await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(o => hasConvertToPatientForms.Contains(o.Id)).ToListAsync()).Select(o => o.QuestionnaireItemId).ToList();
                CustomAddPatientGroups = (await _repo.Database.Table<QuestionnaireItem>().Where(o => convertToPatientFormsItemIds.Contains(o.Id)).ToListAsync()).Select(o => o.QuestionnaireGroupId).ToList();
            }

            var spAppReviewItemPropertyItems = await _repo.Database.Table<QuestionnaireItemPropertyItemSetting>().Where(o => o.Name == "spAppReview").ToListAsync();

            SpAppReviewItemPropertyItemIds = spAppReviewItemPropertyItems.Select(o => o.QuestionnaireItemPropertyItemId).ToList();

            // Set just before the distinct mobile headers go through HomeGroupByMobileHeader in
            // the next statement.
            currentGroupingSequence = 4;
            SeperateQuestionnaireCategoriesHomeGroups = SeperateQuestionnaireCategories.Select(o => o.MobileGroupHeader).Distinct().Select(HomeGroupByMobileHeader).ToList();
            var seperateCategoryIds = SeperateQuestionnaireCategories.Select(o => (Guid?)o.Cat.Id).ToList();

            // A category can repeat in SeperateQuestionnaireCategories when it is linked to
            // several consultation types, but Contains means each dependant row is fetched only
            // once.
            var questionnaireDependants = await _repo.Database.Table<QuestionnaireDependant>().Where(o => seperateCategoryIds.Contains(o.QuestionnaireCategoryId) && o.QuestionnaireCategoryId != null).ToListAsync();

            // Categories with no dependants get no key, so lookups here need to handle a missing
            // key.
            SeperateQuestionnaireCategoriesDependants = questionnaireDependants.GroupBy(o => o.QuestionnaireCategoryId.Value).ToDictionary(o => o.Key, i => i.ToList());

            SeperateGroupIds = SeperateQuestionnaireCategories.Select(o => (Guid?)o.Grp.Id).ToList();

            // Matches on group id the same way as the category query above. Groups without
            // dependants are left out of the dictionary.
            var questionnaireGroupDependants = await _repo.Database.Table<QuestionnaireDependant>().Where(o => SeperateGroupIds.Contains(o.QuestionnaireGroupId) && o.QuestionnaireGroupId != null).ToListAsync();

            // because we are only loading the seperates, it should be only seperate groups.
            SeperateQuestionnaireGroupDependants = questionnaireGroupDependants.GroupBy(o => o.QuestionnaireGroupId.Value).ToDictionary(o => o.Key, i => i.ToList());

            // Keeps workflows flagged active and leaves out the COMPLETE id.
            ActiveWorkflows = (await _repo.Database.Table<Workflow>().Where(o => o.IsActiveStatus == true && o.Id != (int)WORKFLOWS.COMPLETE).ToListAsync()).Select(o => o.Id).ToList();
            
            // A null or false Multiple counts as single instance. A group id appears once per
            // consultation type that links it, so it can repeat.
            SingleInstances = SeperateQuestionnaireCategories.Where(o => !(o.Grp.Multiple == true)).Select(o => o.Grp.Id).ToList();

            // StartsWith also matches setting names that carry extra text after the prefix.
            var mobileFormIdentifierSettings = await _repo.Database.Table<QuestionnaireItemPropertyItemSetting>().Where(o => o.Name.StartsWith("formIdentifierStringFormat")).ToListAsync();

            var multiInstanceFormIdentifiersPiId = mobileFormIdentifierSettings.Select(o => o.QuestionnaireItemPropertyItemId).ToList();

            var mobileFormIdentifierItemPropertyItems = await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(o => multiInstanceFormIdentifiersPiId.Contains(o.Id)).ToListAsync();

            var mobileFormIdentifierItemPropertyItemsWithQi = mobileFormIdentifierItemPropertyItems.Select(o => new { o.Id, o.QuestionnaireItemId, o.QuestionnaireLookupGroupId }).ToList();

            var multiInstanceFormIdentifiersPropertyItemIds = mobileFormIdentifierItemPropertyItemsWithQi.Select(o => o.QuestionnaireItemId).ToList();


            var mobileFormIdentifierQuestionnaireItems = await _repo.Database.Table<QuestionnaireItem>().Where(o => multiInstanceFormIdentifiersPropertyItemIds.Contains(o.Id)).ToListAsync();

            var mobileFormIdentifierQuestionnaireItemsWithPi = mobileFormIdentifierQuestionnaireItems.Select(o => new { o.QuestionnaireGroupId, o.Id }).ToList();

            // Links each identifier property item to its questionnaire item so that its group id
            // is known.
            var piWithQi = mobileFormIdentifierItemPropertyItemsWithQi.Join(mobileFormIdentifierQuestionnaireItemsWithPi, pi => pi.QuestionnaireItemId, qi => qi.Id, (pi, qi) => new { pi, qi });

            // Each entry joins a setting to its property item, that item's group and lookup group.
            // A property item with several matching settings gives one entry per setting.
            MultiInstanceGroupWithIdentifier = piWithQi
                .Join(mobileFormIdentifierSettings, a => a.pi.Id, settings => settings.QuestionnaireItemPropertyItemId, (a, settings) => new MultiInstanceGroupWithIdentifier(id: a.pi.Id, questionnaireGroupId: a.qi.QuestionnaireGroupId, questionnaireLookupGroupId: a.pi.QuestionnaireLookupGroupId, questionnaireItemPropertyItemId: settings.QuestionnaireItemPropertyItemId, name: settings.Name, value: settings.Value))
                .ToList();

            LookupGroupsToLoad = MultiInstanceGroupWithIdentifier.Select(o => o.QuestionnaireLookupGroupId).Distinct().ToList();


            var consultationTypes = await _repo.Database.Table<ConsultationType>().Where(o => AppConsultationTypes.Contains(o.Id)).ToListAsync();


            // Sorted first by ConsultationTypeOrder, with ties broken by Sequence.
            ConsultationTypes = consultationTypes.OrderBy(ConsultationTypeOrder).ThenBy(o => o.Sequence).ToList();

            // Set before the ReloadPending check, so ViewLoaded sees the data as loaded when it
            // runs.
            InitLoaded = true;


            if (ReloadPending)
            {
                await ViewLoaded();
            }

        }
    }
}
