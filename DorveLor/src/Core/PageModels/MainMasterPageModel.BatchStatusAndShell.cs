/*
 * Moves a consultation batch to a new workflow status and builds grouped questionnaire entries for
 * the side menu. SendStatusUpdate closes the shell menu, holds Loading true while it works, saves
 * the batch and a queued sync action, syncs them, and then tells listeners through
 * MessagingCenter. BuildShellForQuestionaires reads questionnaire dependants and groups and
 * appends one header per qualifying group to _shell.MenuItems without clearing it first, so a
 * repeat call adds the same headers again.
 */
namespace DorveLor.Core.PageModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using global::CYVOVAN.Core.Models.Mobile;
    using global::Repository;
    using global::Xamarin.Forms;
    using Acr.UserDialogs;
    using FreshMvvm;
    using DorveLor.Bootstrap.Constants;
    using DorveLor.Core.Helpers;
    using DorveLor.Core.Navigation.Containers;
    using Torretec.Common.Sync;

    public partial class MainMasterPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Both branches queue the same sync action, stamp the batch with the new workflow id and
        /// the current time, and sync by the batch id; only completion adds the signature check and
        /// the return home.
        /// </summary>
        private async Task SendStatusUpdate(Guid batchId, LookupValue wf)
        {
            ConsultationBatch consultationBatch = null;

            _shell.SetIsPresented(false);
            Loading = true;

            consultationBatch = await _repo.Database.Table<ConsultationBatch>().Where(d => d.Id == batchId).FirstOrDefaultAsync();

            // The new status travels as the lookup id in text form in ExtraData, tied to the batch
            // through AffectedId.
            var syncAction = new SyncAction
            {
                CustomSyncType = DorveLor.Bootstrap.Constants.Constants.CustomSyncActions.UpdateConsultationBatchStatus,
                AffectedId = batchId,
                ExtraData = wf.LookupId.ToString(),
                FromBroker = false,
                Priority = 2
            };

            bool isCompleting = false;

            if (wf.LookupId == Repository.Constants.BatchWorkflows.CompleteSession)
            {
                // Complete everything
                var participants = await GroupSessionHelper.GetParticipantsForBatch(_repo, batchId);
                // When any participant lacks a loaded group signature, the user must answer "Yes";
                // "No", "Cancel" or dismissing the sheet stops here before anything is written.
                if (participants.Any(k => !k.GroupSessionSignatureLoaded))
                {
                    if (await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync("Not all participants have signed, do you wish to continue?", "Cancel", null, null, "Yes", "No") != "Yes")
                    {
                        // Loading is cleared before the early return so the busy state does not
                        // stay on.
                        Loading = false;
                        return;
                    }
                }

                // The action is inserted only after confirmation, so a cancelled completion leaves
                // no queued action.
                await _repo.Insert(syncAction);

                consultationBatch.BatchWorkflowId = wf.LookupId;
                consultationBatch.Datestamp = DateTime.Now;
                await _repo.InsertOrUpdate(consultationBatch);
                _selectedUser.ConsultationBatch = consultationBatch;

                await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?>() {consultationBatch.Id});
                isCompleting = true;
            }
            else
            {
                // Insert the action
                await _repo.Insert(syncAction);

                consultationBatch.BatchWorkflowId = wf.LookupId;
                consultationBatch.Datestamp = DateTime.Now;
                await _repo.InsertOrUpdate(consultationBatch);

                await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?>()
                {
                    consultationBatch.Id
                });

                _selectedUser.ConsultationBatch = consultationBatch;
            }

            // Sent with the string "ConsultationBatchSelected" as sender and "BatchStatusUpdated"
            // as the message.
            MessagingCenter.Instance.Send<string>("ConsultationBatchSelected", "BatchStatusUpdated");

            Loading = false;

            // A completed session returns to home; any other status re-announces the same batch id
            // through "SelectedBatch".
            if (isCompleting)
            {
                HomeCommand.Execute(null);
            }
            else
            {
                MessagingCenter.Instance.Send<string, Guid>("ConsultationBatchSelected",
                    "SelectedBatch", batchId);
            }

            UserDialogs.Instance.Toast("Successfully updated");
        }

        /// <summary>
        /// The result is always true.
        /// </summary>
        private async Task<bool> BuildShellForQuestionaires(List<Guid> questionnaireCategoryIds)
        {
            // Cast to Guid? so the query's Contains compares values of the same type as
            // QuestionnaireCategoryId.
            var tquestionnaireCategoryIds = questionnaireCategoryIds
                .Select(k => (Guid?) k)
                .ToList();

            var questionnaireDependants = await _repo.Database.Table<QuestionnaireDependant>()
                .Where(k => tquestionnaireCategoryIds.Contains(k.QuestionnaireCategoryId)).ToListAsync();

            // Dependants with no group are dropped, and a group shared by several dependants
            // appears once.
            var seperateGroupIds = questionnaireDependants.Where(k=>k.QuestionnaireGroupId != null).Select(k=>k.QuestionnaireGroupId).Distinct().ToList();

            // Only groups flagged to separate their categories get a header; dependants in other
            // groups get no menu entry here.
            var questionnaireGroups = await _repo.Database.Table<QuestionnaireGroup>()
                .Where(k => seperateGroupIds.Contains(k.Id) && k.SeperateQuestionnaireCategoriesIntoGroups == true).ToListAsync();
            
            foreach (var questionnaireGroup in questionnaireGroups)
            {
                // For example, a group with three dependants, one in "Consultation Session",
                // yields two child items.
                var formsForGroup = questionnaireDependants.Where(k => k.QuestionnaireCategory.CategoryName != "Consultation Session" && k.QuestionnaireGroupId == questionnaireGroup.Id);

                var parentMenuItem = new ShellMasterDetailContainer.CustomNavigationItemModel
                {
                    HeaderText = questionnaireGroup.GroupName
                };

                foreach (var item in formsForGroup)
                {
                    // Each child opens the forms list page in a NavigationContainer for its
                    // questionnaire category.
                    var menuItem = new ShellMasterDetailContainer.CustomNavigationItemModel
                    {
                        Container = typeof(NavigationContainer),
                        Page =  typeof(ConsultationFormsListPageModel),
                        QuestionnaireCategoryId = item.QuestionnaireCategoryId
                    };

                    parentMenuItem.PageItems.Add(menuItem);
                }

                // A group's header is added even when every dependant was filtered out and it has
                // no child items.
                _shell.MenuItems.Add(parentMenuItem); 

            }

            return true;
        }
    }
}
