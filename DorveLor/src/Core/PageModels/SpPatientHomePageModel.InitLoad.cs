/*
 * Loads the questionnaire setup for the consultation types of the selected project from the local
 * database and stores it in page-model properties for later use. InitLoad runs one awaited query
 * at a time. Later steps build on earlier results: the consultation type ids from the first query,
 * the SeperateQuestionnaireCategories list, and SpAppReviewItemPropertyItemIds. Because of this,
 * the steps cannot be reordered freely. If a step throws, the properties assigned before it keep
 * their new values and the later ones stay unchanged.
 */
using CYVOVAN.Core.Models.Mobile;
using Repository;
using Repository.Models.ViewModels;
using System;
using System.Threading.Tasks;
using System.Linq;
using Torretec.Common;
using FreshMvvm;
using Xamarin.Essentials;
using Connectivity = Xamarin.Essentials.Connectivity;

namespace DorveLor.Core.PageModels
{
    public partial class SpPatientHomePageModel : FreshBasePageModel
    {
        // Orders consultation types by their OT sequence; this app never switches it on.
        private bool otView;

        /// <summary>
        /// Must complete before anything reads the properties it fills; each property is replaced
        /// here rather than merged with earlier values.
        /// </summary>
        public async Task InitLoad()
        {
            // The consultation type ids linked to App.SelectedProjectId; every later
            // consultation-type filter in this method uses this list.
            var appConsultationTypes = (await _repo.Database.Table<AppConsultationType>().Where(o => o.AppId == App.SelectedProjectId).ToListAsync()).Select(o => o.ConsultationTypeId).ToList();
            var consultationTypeCategories = await _repo.Database.Table<ConsultationTypeQuestionnaireCategory>().Where(o => appConsultationTypes.Contains(o.ConsultationTypeId)).ToListAsync();
            var categories = await _repo.Database.Table<QuestionnaireCategory>().ToListAsync();
            // Maps each consultation type id to whether any of its linked categories has TypeId 3;
            // for example, links to categories of TypeId 1 and 3 give true. A type with no
            // matching category has no key, because the inner join drops it.
            this.QuestionnaireCategories = consultationTypeCategories.Join(categories, ct => ct.QuestionnaireCategoryId, cat => cat.Id, (ct, cat) => new QuestionnaireCategories(ct.ConsultationTypeId, cat.TypeId))
                .GroupBy(o => o.ConsultationTypeId).ToDictionary(o => o.Key, i => i.Any(q => q.TypeId == 3));

            var seperateConsultationTypeCategories = await _repo.Database.Table<ConsultationTypeQuestionnaireCategory>().Where(o => appConsultationTypes.Contains(o.ConsultationTypeId)).ToListAsync();
            // Keeps only categories whose TypeId is not 4 and that have a non-empty
            // MobileGroupHeader; TypeId 4 categories are loaded separately below.
            var seperateCategories = await _repo.Database.Table<QuestionnaireCategory>().Where(o => o.TypeId != 4 && o.MobileGroupHeader != null && o.MobileGroupHeader != "").ToListAsync();

            var seperateQuestionnaireCategoriesCats = seperateConsultationTypeCategories.Join(seperateCategories, ct => ct.QuestionnaireCategoryId, cat => cat.Id, (ct, cat) => new { ct, cat });

            var seperateQuestionnaireQroups = await _repo.Database.Table<QuestionnaireGroup>().ToListAsync();

            // Produces one entry per category link and group pair, so a category linked to two
            // consultation types yields each of its groups twice. The group title is the group's
            // MobileGroupHeader, or its Name when that header is null or empty.
            SeperateQuestionnaireCategories = seperateQuestionnaireCategoriesCats.Join(seperateQuestionnaireQroups, a => a.ct.QuestionnaireCategoryId, grp => grp.QuestionnaireCategoryId, (a, grp) => new SeperateQuestionnaireCategories(a.cat.MobileGroupHeader, grp.MobileGroupHeader == null || grp.MobileGroupHeader == "" ? grp.Name : grp.MobileGroupHeader, a.cat.Sequence, grp, a.cat, a.ct.ConsultationTypeId)).ToList();

            var seperatePatientConsultationTypeCategories = await _repo.Database.Table<ConsultationTypeQuestionnaireCategory>().Where(o => appConsultationTypes.Contains(o.ConsultationTypeId)).ToListAsync();
            var seperatePatientCategories = await _repo.Database.Table<QuestionnaireCategory>().Where(o => o.TypeId == 4).ToListAsync();

            var seperatePatientQuestionnaireCategoriesCats = seperatePatientConsultationTypeCategories.Join(seperatePatientCategories, ct => ct.QuestionnaireCategoryId, cat => cat.Id, (ct, cat) => new { ct, cat });

            var seperatePatientQuestionnaireQroups = await _repo.Database.Table<QuestionnaireGroup>().ToListAsync();

            // Same shape as SeperateQuestionnaireCategories, but only for TypeId 4 categories. It
            // always uses the group Name as the title and does not require a category header.
            SeperatePatientCategories = seperatePatientQuestionnaireCategoriesCats.Join(seperatePatientQuestionnaireQroups, a => a.ct.QuestionnaireCategoryId, grp => grp.QuestionnaireCategoryId, (a, grp) => new SeperateQuestionnaireCategories(a.cat.MobileGroupHeader, grp.Name, a.cat.Sequence, grp, a.cat, a.ct.ConsultationTypeId)).ToList();

            var spAppReviewItemPropertyItemSettingIds = await _repo.Database.Table<QuestionnaireItemPropertyItemSetting>().Where(o => o.Name == "spAppReview").ToListAsync();
            // Property item ids of settings named "spAppReview"; the item and group lookups
            // further down start from this list.
            SpAppReviewItemPropertyItemIds = spAppReviewItemPropertyItemSettingIds.Select(o => o.QuestionnaireItemPropertyItemId).ToList();

            var spAppReviewHourSettingPropertyItemIds = await _repo.Database.Table<QuestionnaireItemPropertyItemSetting>().Where(o => o.Name == "spAppReviewHours").ToListAsync();
            var spAppReviewHourSettingPropertyItems = spAppReviewHourSettingPropertyItemIds.Select(o => new { o.QuestionnaireItemPropertyItemId, o.Value }).ToList();
            spAppReviewHourSettingPropertyItemIds = null;
            var spAppReviewHourSettingPropertyItemIdsToGet = spAppReviewHourSettingPropertyItems.Select(o => o.QuestionnaireItemPropertyItemId).ToList();

            var spAppReviewHourSettingPropertyItems2 = await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(o => spAppReviewHourSettingPropertyItemIdsToGet.Contains(o.Id)).ToListAsync();

            var spAppReviewHourSettingPropertyItems3 = spAppReviewHourSettingPropertyItems2.Select(o => new { Id = o.Id, o.QuestionnaireItemId }).ToList();
            spAppReviewHourSettingPropertyItemIdsToGet = spAppReviewHourSettingPropertyItems3.Select(o => o.QuestionnaireItemId).ToList();

            var spAppReviewHourSettingPropertyItems4 = await _repo.Database.Table<QuestionnaireItem>().Where(o => spAppReviewHourSettingPropertyItemIdsToGet.Contains(o.Id)).ToListAsync();

            var spAppReviewHourSettingPropertyItems5 = spAppReviewHourSettingPropertyItems4.Select(o => new { o.Id, o.QuestionnaireGroupId }).ToList();

            // Follows each "spAppReviewHours" setting through its property item and questionnaire
            // item to a group, giving (group id, hours) pairs. A setting whose property item or
            // item is not found is dropped by the inner joins. A non-numeric Value makes int.Parse
            // throw, which ends InitLoad at this step.
            this.SpAppReviewHoursPerGroup = spAppReviewHourSettingPropertyItems.Join(spAppReviewHourSettingPropertyItems3, o => o.QuestionnaireItemPropertyItemId, pi => pi.Id, (o, pi) => new { o, pi }).Join(spAppReviewHourSettingPropertyItems5, a => a.pi.QuestionnaireItemId, grp => grp.Id, (a, grp) => new Tuple<Guid, int>(grp.QuestionnaireGroupId, int.Parse(a.o.Value))).ToList();

            var spAppReviewItemPropertyItems = await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(o => SpAppReviewItemPropertyItemIds.Contains(o.Id)).ToListAsync();

            SpAppReviewItemIds = spAppReviewItemPropertyItems.Select(o => o.QuestionnaireItemId).ToList();
            var spAppReviewItems = await _repo.Database.Table<QuestionnaireItem>().Where(o => SpAppReviewItemIds.Contains(o.Id)).ToListAsync();

            // One group id per review item, so a group holding two review items appears twice.
            SpAppReviewGroupIds = spAppReviewItems.Select(o => o.QuestionnaireGroupId).ToList();

            this.currentGroupingSequence = 4;

            // Applies CreateGroup to each distinct category header, in the order each header first
            // appears in SeperateQuestionnaireCategories.
            SeperateQuestionnaireCategoriesHomeGroups = SeperateQuestionnaireCategories.Select(o => o.MobileGroupHeader).Distinct().Select(CreateGroup).ToList();

            // Cast to Guid? so Contains matches the nullable QuestionnaireCategoryId column in the
            // query.
            var seperateCategoryIds = SeperateQuestionnaireCategories.Select(o => (Guid?)o.Cat.Id).ToList();
            var seperateCategoryDependants = await _repo.Database.Table<QuestionnaireDependant>().Where(o => seperateCategoryIds.Contains(o.QuestionnaireCategoryId)
                && o.QuestionnaireCategoryId != null).ToListAsync();

            // Reading .Value is safe because the query excludes null category ids. Categories
            // without dependants have no key, so lookups must allow a missing entry.
            this.SeperateQuestionnaireCategoriesDependants = seperateCategoryDependants.GroupBy(o => o.QuestionnaireCategoryId.Value).ToDictionary(o => o.Key, i => i.ToList());

            SeperateGroupIds = SeperateQuestionnaireCategories.Select(o => (Guid?)o.Grp.Id).ToList();
            var seperateGroupDependants = await _repo.Database.Table<QuestionnaireDependant>().Where(o => SeperateGroupIds.Contains(o.QuestionnaireGroupId)
                && o.QuestionnaireGroupId != null).ToListAsync();

            // Dependants grouped by group id in the same way; groups with no dependants are absent
            // from the dictionary.
            this.SeperateQuestionnaireGroupDependants = seperateGroupDependants.GroupBy(o => o.QuestionnaireGroupId.Value).ToDictionary(o => o.Key, i => i.ToList());

            //single instance groups ***************

            var activeWorkflows = await _repo.Database.Table<Workflow>().Where(o => o.IsActiveStatus == true && o.Id != 23).ToListAsync();
            // Ids of workflows that are active, excluding Id 23.
            ActiveWorkflows = activeWorkflows.Select(o => o.Id).ToList();

            // A null Multiple counts as single-instance, as does false; a group repeated in
            // SeperateQuestionnaireCategories is repeated here too.
            SingleInstances = SeperateQuestionnaireCategories.Where(o => o.Grp.Multiple != true).Select(o => o.Grp.Id).ToList();

            // multi instance groups with lookup identifiers
            var multiInstanceFormIdentifiersPropertyItemSettingIds = await _repo.Database.Table<QuestionnaireItemPropertyItemSetting>().Where(o => o.Name.StartsWith("formIdentifierStringFormat")).ToListAsync();

            var multiInstanceFormIdentifiersPropertyItemIdSettings = multiInstanceFormIdentifiersPropertyItemSettingIds;
            multiInstanceFormIdentifiersPropertyItemSettingIds = null;

            var multiInstanceFormIdentifiersPiId = multiInstanceFormIdentifiersPropertyItemIdSettings.Select(o => o.QuestionnaireItemPropertyItemId).ToList();

            var multiInstanceFormIdentifiersPropertyItems = await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(o => multiInstanceFormIdentifiersPiId.Contains(o.Id)).ToListAsync();

            var multiInstanceFormIdentifiersPropertyItemsTypes = multiInstanceFormIdentifiersPropertyItems.Select(o => new { o.Id, o.QuestionnaireItemId, o.QuestionnaireLookupGroupId }).ToList();

            var multiInstanceFormIdentifiersPropertyItemIds = multiInstanceFormIdentifiersPropertyItemsTypes.Select(o => o.QuestionnaireItemId).ToList();

            var multiInstanceFormIdentifiersPropertyItemsQ = await _repo.Database.Table<QuestionnaireItem>().Where(o => multiInstanceFormIdentifiersPropertyItemIds.Contains(o.Id)).ToListAsync();

            var multiInstanceFormIdentifiersPropertyItemsTypesQ = multiInstanceFormIdentifiersPropertyItemsQ.Select(o => new { o.QuestionnaireGroupId, o.Id }).ToList();

            // Links each matching setting to its property item and then to the item's group,
            // giving one record per setting. A property item with two prefixed settings therefore
            // yields two records that share the same group and lookup group.
            this.MultiInstanceGroupWithIdentifier = multiInstanceFormIdentifiersPropertyItemsTypes.Join(multiInstanceFormIdentifiersPropertyItemsTypesQ, a => a.QuestionnaireItemId, qi => qi.Id, (pi, qi) => new { pi, qi })
                .Join(multiInstanceFormIdentifiersPropertyItemIdSettings, a => a.pi.Id, settings => settings.QuestionnaireItemPropertyItemId, (a, settings) => new MultiInstanceGroupWithIdentifier(a.pi.Id, a.qi.QuestionnaireGroupId, a.pi.QuestionnaireLookupGroupId, settings.QuestionnaireItemPropertyItemId, settings.Name, settings.Value)).ToList();

            // Each lookup group id appears once, even when several identifier settings point to
            // it.
            this.LookupGroupsToLoad = MultiInstanceGroupWithIdentifier.Select(o => o.QuestionnaireLookupGroupId).Distinct().ToList();

            var appConsultationTypes1 = await _repo.Database.Table<ConsultationType>().Where(o => appConsultationTypes.Contains(o.Id)).ToListAsync();

            // Sorts by Sequence, or by SequenceOT when otView is true, and breaks ties by
            // Sequence. For example, with otView false, types with Sequence 2, 1, 3 come out as 1,
            // 2, 3.
            ConsultationTypes = appConsultationTypes1.OrderBy(o => !otView ? o.Sequence : o.SequenceOT).ThenBy(o => o.Sequence).ToList();
        }
    }
}
