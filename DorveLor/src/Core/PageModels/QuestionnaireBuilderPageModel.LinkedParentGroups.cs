using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel
    {
        // Left out of the build, as DorveLor.csproj says.
        /// <summary>
        /// Recursively adds the parent groups that the items link to. A cycle of links would keep
        /// recursing, and a group reached twice is added again.
        /// </summary>
        async Task<List<QuestionnaireGroup>> GetLinkedParentQuestionnaireGroups(List<Guid> ids)
        {
            var questionnaireGroups = await this._repo.GetActiveQuestionnaireGroupsAsync(ids);

            var linkedIds = questionnaireGroups.SelectMany(o => o.QuestionnaireItems).Where(o => o.LinkedParentQuestionnaireGroupId != null)
                .Select(o => o.LinkedParentQuestionnaireGroupId).ToList();

            if (linkedIds.Count > 0)
            {
                questionnaireGroups.AddRange(await this.GetLinkedParentQuestionnaireGroups(linkedIds));
            }

            return questionnaireGroups;
        }
    }
}
