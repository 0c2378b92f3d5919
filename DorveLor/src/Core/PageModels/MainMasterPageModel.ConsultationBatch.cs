/*
 * Opens a consultation batch from the main master page and prepares the navigation menu for it.
 * When the batch id is empty or not in the local table, a group-session batch is created from the
 * lowest-sequence QA process and its first workflow, saved, and announced through a message. When
 * the batch is found, it becomes the selected user's batch, and menu entries are hidden or shown
 * by the dependant exclusion rules. Any old instance entries are cleared, and for a batch that is
 * not new, one action page is added for each prerequisite workflow. Each action page's command
 * appends its workflow to the stored batch, saves it and rebuilds the project list.
 */
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using DorveLor.Core.Navigation.Containers;
using Repository.Models;
using Repository.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Constants = Repository.Utils.Constants;
using LifeCycle = CYVOVAN.Core.Models.Mobile.LifeCycle;
namespace DorveLor.Core.PageModels
{

    public partial class MainMasterPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Opens an existing batch, or creates a new group-session batch when batchId is empty or
        /// not found locally. A newly created batch is announced through MessagingCenter rather
        /// than set up here; menu setup only runs on the existing-batch branch.
        /// </summary>
        // Set when a batch workflow step is saved; nothing reads them back yet.
        private object RansomArguments;
        private object CurrentPageModel;

        public async Task openConsultationBatch(Guid batchId)
        {

            // An empty id skips the lookup, so it always leads to the creation branch.
            var consultationBatch = batchId == Guid.Empty ? null : await _repo.Database.Table<ConsultationBatch>().Where(d => d.Id == batchId).FirstOrDefaultAsync();
            if (consultationBatch == null)
            {
                // The group-session QA process with the lowest Sequence is the one a new batch
                // starts with.
                var consultationBatchTypeQAProcess = await _repo.Database.Table<ConsultationBatchTypeQAProcess>()
               .Where(q => q.ConsultationBatchTypeId == Repository.Utils.Constants.ConsultationBatchTypes.GroupSession).OrderBy(q => q.Sequence).FirstOrDefaultAsync();

                var workFlowIds = (await _repo.Database.Table<ConsultationBatchTypeQAProcessBatchWorkflow>()
               .Where(s => s.ConsultationBatchTypeQAProcessId == consultationBatchTypeQAProcess.Id).ToListAsync()).Select(a => a.BatchWorkflowId).ToList();


                // Of the lookup values linked to that QA process, only the lowest-Sequence one is
                // taken; when none match, workFlows is null and the batch gets a null
                // BatchWorkflowId.
                var workFlows = await _repo.Database.Table<LookupValue>()
               .Where(d => workFlowIds.Contains(d.LookupId))
               .OrderBy(s => s.Sequence).FirstOrDefaultAsync();


                // The assignment inside the initializer also overwrites batchId, so the message
                // sent below carries the new id rather than the empty or unknown one passed in.
                consultationBatch = new ConsultationBatch()
                {
                    Id = batchId = System.Guid.NewGuid(),
                    ChangedBy = _cred.UserName,
                    Datestamp = System.DateTime.Now,
                    Status = 1,
                    ConsultationBatchTypeId = Constants.ConsultationBatchTypes.GroupSession,
                    QAProcessId = consultationBatchTypeQAProcess.QAProcessId.Value,
                    CreatedById = _cred.UserId,
                    CreatedDate = System.DateTime.Now,
                    ServerCreated = false,
                    IsNewBatch = true,
                    BatchWorkflowId = workFlows?.LookupId
                };

                // The batch is stored locally first, with ServerCreated false and IsNewBatch true.
                await _repo.InsertOrUpdate(consultationBatch);

                MessagingCenter.Instance.Send("ConsultationBatchSelected", "SelectedBatch", batchId);

            }
            else
            {
                // The current menu page is kept only when the same batch is reopened while it is
                // already selected; otherwise null is passed to SetListSource at the end.
                var currentPage = _selectedUser.ConsultationBatch != null && _selectedUser.ConsultationBatchId == batchId ? ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(a => a.Identifier == ((ShellMasterDetailContainer)_shell).CurrentPageIdentifier) : null;

                // These flags switch the master page into batch mode, with no patient or
                // consultation selected.
                ShowProjects = true;
                IsPatientSelected = false;
                IsConsultationSelected = false;
                IsConsultationBatchSelected = true;

                _selectedUser.ConsultationBatch = consultationBatch;
                _selectedUser.ConsultationBatchId = batchId;

                var questionnaireCategoryIds = new List<Guid>();

                // Questionnaire categories come from the batch type, not from the batch itself.
                var batchCategories = await _repo.Database.Table<ConsultationBatchTypeQuestionnaireCategory>().Where(o => o.ConsultationBatchTypeId == consultationBatch.ConsultationBatchTypeId).ToListAsync();

                questionnaireCategoryIds = batchCategories.Select(o => o.QuestionnaireCategoryId).ToList();
                // Loading the dependants fills the separate category and group dependant
                // collections that the exclusion query reads next.
                await LoadQuestionnaireVisibilityDependants(questionnaireCategoryIds);
                var excludedByDependants = await QuestionnaireGroup.GetExcludedBasedOnDependants(_repo, null, SeperateQuestionnaireCategoriesDependants, SeperateQuestionnaireGroupDependants, null, null, _cred.UserId,
                   _selectedUser.IsPatientApp);


                // Entries whose category or group is in the excludedByDependants result are hidden, and all
                // others are shown. Entries with null ids can only fall into the second set.
                var items = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => excludedByDependants.CategoryIds.ToList().Select(o => (Guid?)o).ToList().Contains(o.QuestionnaireCategoryId)
                || excludedByDependants.GroupIds.ToList().Select(o => (Guid?)o).ToList().Contains(o.QuestionnaireGroupId)
                ).ToList();

                foreach (var item in items)
                    item.IsHidden = true;

                // Every entry gets an explicit IsHidden value, so state left over from an earlier
                // selection does not carry across.
                var restOfItems = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => !excludedByDependants.CategoryIds.ToList().Select(o => (Guid?)o).ToList().Contains(o.QuestionnaireCategoryId)
                && !excludedByDependants.GroupIds.ToList().Select(o => (Guid?)o).ToList().Contains(o.QuestionnaireGroupId)
               ).ToList();

                foreach (var item in restOfItems)
                    item.IsHidden = false;

                // Grouping is switched on when any header has more than one visible category
                // entry; for example, two visible entries under one header are enough.
                if (((ShellMasterDetailContainer)_shell).PageMetaData.Where(o => !o.IsHidden && o.QuestionnaireCategoryId.HasValue).GroupBy(o => o.GroupHeader).Any(o => o.Count() > 1))
                    MessagingCenter.Send<String, bool>("MasterPageGroupingToggle", "Toggle", true);

                // The list is copied before removal, so PageMetaData is not changed while it is
                // being enumerated. This drops action pages added for an earlier batch.
                foreach (var item in ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.IsInstance).ToList())
                    ((ShellMasterDetailContainer)_shell).PageMetaData.Remove(item);


                // The QA process row is matched on both the batch type and the batch's own
                // QAProcessId.
                var consultationBatchTypeQAProcesses = await _repo.Database.Table<ConsultationBatchTypeQAProcess>().Where(ct => ct.ConsultationBatchTypeId == consultationBatch.ConsultationBatchTypeId && ct.QAProcessId == consultationBatch.QAProcessId).FirstOrDefaultAsync();


                // A batch with no BatchWorkflowId matches no row here, and then no
                // prerequisites are loaded.
                var consultationBatchTypeQAProcessBatchWorkflow = await _repo.Database.Table<ConsultationBatchTypeQAProcessBatchWorkflow>().Where(a => a.ConsultationBatchTypeQAProcessId == consultationBatchTypeQAProcesses.Id && a.BatchWorkflowId == consultationBatch.BatchWorkflowId).FirstOrDefaultAsync();

                // Each prerequisite row names a workflow that is offered as an action from the
                // batch's current workflow.
                var preRequsities = consultationBatchTypeQAProcessBatchWorkflow == null ? new List<WorkflowPreRequisite>() : await _repo.Database.Table<WorkflowPreRequisite>().Where(a => a.ConsultationBatchTypeQAProcessBatchWorkflowId == consultationBatchTypeQAProcessBatchWorkflow.Id).ToListAsync();

                var availableWorkflowIds = preRequsities.Select(d => d.WorkflowId).ToList();

                var workFlows = await _repo.Database.Table<LookupValue>()
                     .Where(s => availableWorkflowIds.Contains(s.LookupId)).ToListAsync();

                // New batches get no action pages; these pages appear only after the batch is
                // opened again with IsNewBatch cleared.
                if (!consultationBatch.IsNewBatch)
                {
                    foreach (var wf in workFlows)
                    {
                        // This is searched again on each pass. The first page added creates a
                        // header ending in "Actions", so later workflows reuse that header instead
                        // of numbering a new one.
                        var actions = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(o => o.GroupHeader != null && o.GroupHeader != "" && o.GroupHeader.EndsWith("Actions"));

                        ((ShellMasterDetailContainer)_shell).AddPageWithMetaDataWithHeader<ProfileBuilderPageModel>($"{Guid.NewGuid().ToString()}_{wf.Name}", null, "\uF0E7", "medication_blue.png", actions?.GroupHeader ?? $"{((ShellMasterDetailContainer)_shell).PageMetaData.Where(o => o.GroupHeader != null && o.GroupHeader != "").Select(o => o.GroupHeader).Distinct().Count()}. Actions",
                            new Command(async () =>
                            {
                                // The batch is read again when the command runs, so WorkflowIds
                                // includes any earlier taps and is not the copy captured when the
                                // menu was built.
                                var consultationWorkflow = await _repo.Database.Table<ConsultationBatch>().Where(d => d.Id == consultationBatch.Id).FirstOrDefaultAsync();

                                // This is the instance entry open at tap time; it is removed from
                                // the menu once the batch has been saved.
                                var item = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(o => o.IsInstance);

                                // WorkflowIds is a comma-joined string. If the id text already
                                // appears in it, nothing is added. Otherwise an empty value
                                // becomes "A", and "A" becomes "A,B".
                                if (!consultationWorkflow.WorkflowIds.Contains(wf.LookupId.ToString()))
                                {
                                    if (consultationWorkflow.WorkflowIds.Count() == 0)
                                        consultationWorkflow.WorkflowIds = wf.LookupId.ToString();
                                    else
                                        consultationWorkflow.WorkflowIds = $"{consultationWorkflow.WorkflowIds},{wf.LookupId.ToString()}";
                                }

                                var currentWorkFlow = LifeCycle.GetBatchCurrentWorkFlow(consultationWorkflow);

                                var index = workFlows.FindIndex(d => d.LookupId == currentWorkFlow.Id);


                                if (index <= workFlows.Count() - 1)
                                {
                                    // The reloaded record is the one saved below, so this
                                    // assignment makes the tapped workflow the stored current
                                    // workflow.
                                    consultationWorkflow.BatchWorkflowId = wf.LookupId;
                                }
                                else
                                {
                                    consultationBatch.BatchWorkflowId = wf.LookupId;
                                }
                                await _repo.InsertOrUpdate(consultationWorkflow);

                                ((ShellMasterDetailContainer)_shell).PageMetaData.Remove(item);

                                RansomArguments = null;
                                // The page model is taken from the entry that matches the shell's
                                // current identifier after the instance entry has been removed.
                                CurrentPageModel = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(d => d.Identifier == ((ShellMasterDetailContainer)_shell).CurrentPageIdentifier);


                                // currentPage was captured when the menu was built, so the list is
                                // rebuilt around the page that was current then.
                                _shell.SetListSource(Torretec.Interfaces.NavigationItemTypes.Project, true, currentPage);
                            }), null, NavigationItemTypes.Project);
                    }
                }


                // Participants is shown only for batches that are not new. Both IsVisible and
                // IsHidden are set so that they never disagree.
                var participants = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(s => s.Identifier == "Participants");

                if (participants != null)
                {
                    participants.IsVisible = !consultationBatch.IsNewBatch;
                    participants.IsHidden = consultationBatch.IsNewBatch;
                }

                // The list is rebuilt only after all hiding, removal and adding steps are done, so
                // it shows the final state of PageMetaData.
                _shell.SetListSource(NavigationItemTypes.Project, true, currentPage);

                // Loading is cleared only on this branch; the creation branch leaves it as it was.
                Loading = false;
            }

        }
    }
}
