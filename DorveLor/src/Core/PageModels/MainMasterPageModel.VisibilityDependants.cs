/*
 * Loads the dependant rows for a set of questionnaire categories, both those tied directly to a
 * category and those tied to a group inside one. Each set is stored as a dictionary of lists,
 * keyed by category id or group id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using DorveLor.Core.Models;
using CYVOVAN.Core.Models;
using CYVOVAN.Core.Models.Mobile;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace DorveLor.Core.PageModels
{
    public partial class MainMasterPageModel : FreshBasePageModel
    {
        async Task<bool> LoadQuestionnaireVisibilityDependants(List<Guid> questionnaireCategoryIds)
        {
            loadedQuestionnaireDependants = questionnaireCategoryIds;
            // The ids are made nullable so Contains can compare them with the nullable
            // QuestionnaireCategoryId column.
            var tquestionnaireCategoryIds = questionnaireCategoryIds.Select(o => (Guid?)o).ToList();
            // Excluding null ids keeps .Value safe during grouping. Categories without dependants
            // get no key.
            SeperateQuestionnaireCategoriesDependants = 
                (await _repo.Database.Table<QuestionnaireDependant>()
                .Where(o => tquestionnaireCategoryIds.Contains(o.QuestionnaireCategoryId) && o.QuestionnaireCategoryId != null)
                .ToListAsync())
                .GroupBy(o => o.QuestionnaireCategoryId.Value)
                .ToDictionary(o => o.Key, i => i.ToList()); ;

            // Collects ids of groups in the requested categories, made nullable to match
            // QuestionnaireGroupId.
            var seperateGroupIds = (await _repo.Database.Table<QuestionnaireGroup>()
                .Where(o => questionnaireCategoryIds.Contains(o.QuestionnaireCategoryId)).ToListAsync())
                .Select(o => (Guid?)o.Id).ToList();

            SeperateQuestionnaireGroupDependants = (await _repo.Database.Table<QuestionnaireDependant>()
                .Where(o => seperateGroupIds.Contains(o.QuestionnaireGroupId) && o.QuestionnaireGroupId != null)
                .ToListAsync())
                .GroupBy(o => o.QuestionnaireGroupId.Value)
                .ToDictionary(o => o.Key, i => i.ToList()); ;

            // Always returns true; a failed query surfaces as an exception instead.
            return true;
        }
    }
}
