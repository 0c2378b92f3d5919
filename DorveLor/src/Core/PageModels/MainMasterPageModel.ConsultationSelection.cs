/*
 * Reconfigures the master-detail navigation shell when a patient or consultation is selected. With
 * a consultation id, it loads the consultation from the local database, or falls back to the one
 * passed in. It then stores the selection on _selectedUser, decides which questionnaire category
 * pages are visible, and adds status-dependent pages plus one action entry per allowed workflow
 * transition. It may also start a video call and a 30-second heartbeat timer. Without a
 * consultation id it switches to new-patient mode and shows the Detail list. The
 * _heartbeatConsultation field is shared between the selection flow and the heartbeat timer
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using DorveLor.Core.Navigation.Containers;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Repository;
using Repository.Models.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    public partial class MainMasterPageModel : FreshMvvm.FreshBasePageModel
    {
        /// <summary>
        /// Holds the consultation loaded by the latest selection. The heartbeat timer reads it on
        /// every tick, so a later selection redirects or stops a running timer instead of starting
        /// a second one.
        /// </summary>
        private CYVOVAN.Core.Models.Mobile.Consultation _heartbeatConsultation;
        /// <summary>
        /// Sets Loading first so the busy state shows at once, then does all database and menu work
        /// inside a background task.
        /// </summary>
        private void OnPatientSelected(string s, SelectedConsultationModel dat)
        {
            Loading = true;

            // While the shell is not yet initialised, subscribes a handler that re-sends the
            // selection message with the same model once OnShellInit fires. Execution still
            // continues below, and each call made before initialisation subscribes one more
            // handler.
            if (!_shell.ShellInit)
            {
                _shell.OnShellInit += (se, e) =>
                {
                    MessagingCenter.Instance.Send<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedConsultation", dat);
                    return;
                };
            }

            // StartNew with an async lambda returns a Task of a Task that nobody awaits.
            // Exceptions inside are caught and logged below, and Loading is cleared.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                // Captured here so the action commands built further down act on this selection's
                // consultation id, even if another consultation is selected when they run.
                var consultationId = dat.ConsultationId;

                // A null or empty Guid sends the selection to the new-patient branch at the else
                // below.
                if (dat.ConsultationId != null && dat.ConsultationId != Guid.Empty)
                {
                    var differentPatient = false;


                    if (dat.PersonId != _selectedUser.SelectedPatientId)
                        differentPatient = true;
                    _selectedUser.SelectedPatientId = dat.PersonId;
                    IsNewPatient = false;
                    // Prefers the locally stored row. Only when none exists is the consultation
                    // from the message used and assigned to _selectedUser.Consultation; a row
                    // found in the database leaves that property unchanged here.
                    var consultation = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>()
                                                         .FirstOrDefaultAsync(o => o.Id == dat.ConsultationId);

                    if (consultation == null)
                    {
                        consultation = dat.Consultation;
                        _selectedUser.Consultation = consultation;
                    }
                    _selectedUser.PrependWorkflow = dat.PrependWorkflow;
                    // The prepended workflow overrides WorkFlowId on the in-memory consultation
                    // only. Nothing is saved here, but every status check below uses this
                    // overridden value.
                    if (dat.PrependWorkflow.HasValue)
                        consultation.WorkFlowId = (int)dat.PrependWorkflow.Value;
                    _heartbeatConsultation = consultation;

                    // Selection flags for the master page; the batch id is cleared so a
                    // consultation selection never keeps a batch from an earlier one.
                    IsPatientSelected = false;
                    ShowProjects = true;
                    IsConsultationSelected = true;
                    _selectedUser.ConsultationBatchId = null;
                    _selectedUser.ConsultationId = dat.ConsultationId;
                    _selectedUser.QuestionnaireGroupAnswerId = dat.QuestionnaireGroupAnswerId;

                    // With the wound care permission, the Progresses and Wounds pages are shown
                    // only when a WoundcareAssessment row has the consultation's id. Without the
                    // permission their IsHidden values are left as they were.
                    if (App.UserPermissionWithRights.Any(z => z.Permission == Repository.PermissionList.Woundcare_WoundCare))
                    {
                        var assessment = await _repo.Database.Table<WoundcareAssessment>().Where(o => o.Id == dat.ConsultationId).FirstOrDefaultAsync();
                        var progresses = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(o => o.Identifier == "Progresses");
                        if (progresses != null)
                            progresses.IsHidden = assessment == null;

                        var wounds = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(o => o.Identifier == "Wounds");
                        if (wounds != null)
                            wounds.IsHidden = assessment == null;
                    }

                    // Category ids that decide which questionnaire pages are shown: an explicit
                    // QuestionnaireGroupId narrows this to that one id, otherwise every category
                    // linked to the consultation's type is used.
                    List<Guid> questionnaireCategoryIds = new List<Guid>();

                    if (dat.QuestionnaireGroupId != null)
                    {
                        questionnaireCategoryIds = new List<Guid> { dat.QuestionnaireGroupId.Value };
                    }
                    else
                    {
                        var consultationCategories = await _repo.Database.Table<ConsultationTypeQuestionnaireCategory>()
                                                       .Where(o => o.ConsultationTypeId == consultation.ConsultationTypeId)
                                                       .ToListAsync();
                        questionnaireCategoryIds = consultationCategories.Select(o => o.QuestionnaireCategoryId).ToList();
                    }

                    // For VaccinationSearchCreate only NonSeperated categories survive. For
                    // example, ids {A, B} where only B has that TypeId leave {B}; if none qualify
                    // the list is empty and every category page is hidden below.
                    if (consultation.WorkFlowId == (int)WorkflowStatus.VaccinationSearchCreate)
                    {
                        var nonSeperatedQuestionnaireCategories = await _repo.Database.Table<QuestionnaireCategory>()
                                                       .Where(o => questionnaireCategoryIds.Contains(o.Id) && o.TypeId == (int)QuestionnaireCategoryType.NonSeperated)
                                                       .ToListAsync();

                        questionnaireCategoryIds = nonSeperatedQuestionnaireCategories.Select(o => o.Id).ToList();
                    }

                    // Awaited before GetExcludedBasedOnDependants, which receives the
                    // SeperateQuestionnaireCategoriesDependants and
                    // SeperateQuestionnaireGroupDependants properties.
                    await LoadQuestionnaireVisibilityDependants(questionnaireCategoryIds);

                    // Returns category ids and group ids that must stay hidden for this patient,
                    // consultation and user, and is used to filter the pages shown below.
                    var excludeBasedOnDependants = await QuestionnaireGroup.GetExcludedBasedOnDependants(_repo,
                                                                                                                   null,
                                                                                                                   SeperateQuestionnaireCategoriesDependants,
                                                                                                                   SeperateQuestionnaireGroupDependants,
                                                                                                                   consultation?.PatientId,
                                                                                                                   consultation?.Id,
                                                                                                                   _cred.UserId,
                                                                                                                   _selectedUser.IsPatientApp);

                    // Pages tied to a category outside the list are hidden. Pages with no
                    // QuestionnaireCategoryId are skipped by both this pass and the next, so their
                    // visibility is untouched.
                    var toHide = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.QuestionnaireCategoryId != null && !questionnaireCategoryIds.Contains(o.QuestionnaireCategoryId.Value));

                    foreach (var toHi in toHide.ToList())
                    {
                        toHi.IsHidden = true;
                    }

                    var toShow = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.QuestionnaireCategoryId != null && questionnaireCategoryIds.Contains(o.QuestionnaireCategoryId.Value));

                    foreach (var toSho in toShow.ToList())
                    {
                        // Each in-list page is shown unless its category or group appears in the
                        // exclusion result. The casts to Guid? let the nullable page ids be
                        // compared directly, so a page whose QuestionnaireGroupId is null never
                        // matches a group exclusion.
                        if (excludeBasedOnDependants.CategoryIds.Select(o => (Guid?)o).ToList().Contains(toSho.QuestionnaireCategoryId) ||
                            excludeBasedOnDependants.GroupIds.Select(o => (Guid?)o).ToList().Contains(toSho.QuestionnaireGroupId))
                            toSho.IsHidden = true;
                        else
                            toSho.IsHidden = false;
                    }


                    // The grouping toggle is sent only when two or more visible category pages
                    // share one GroupHeader. Nothing is sent otherwise, so an earlier toggle state
                    // is not reset here.
                    if (((ShellMasterDetailContainer)_shell).PageMetaData.Where(o => !o.IsHidden && o.QuestionnaireCategoryId != null).GroupBy(o => o.GroupHeader).Any(o => o.Count() > 1))
                        MessagingCenter.Send<string, bool>("MasterPageGroupingToggle", "Toggle", true);

                    // Every entry flagged IsInstance is removed before this selection adds its
                    // status and action entries.
                    var toRemove = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.IsInstance).ToList();

                    foreach (var rem in toRemove.ToList())
                    {
                        ((ShellMasterDetailContainer)_shell).PageMetaData.Remove(rem);
                    }

                    // The call starts only when the provider is not already open, and on the main
                    // thread. The lower-case string form of the consultation id is passed to
                    // Initialise.
                    if (consultation.WorkFlowId == (int)WorkflowStatus.VideoCall)
                    {
                        if (!_videoCallProvider.IsOpen)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                _videoCallProvider.Initialise(consultation.Id.ToString().ToLower());
                                _videoCallProvider.IsVideoConsultation = true;
                                _videoCallProvider.Start();
                            });
                        }
                    }
                    // The chat entry is added for Waiting and WaitingForPractitioner with the
                    // consultation id as its parameter. Its identifier ends in "Consultation
                    // Chat", which the status-page lookup further down matches by suffix.
                    if (consultation.WorkFlowId == (int)WorkflowStatus.WaitingForPractitioner ||
                        consultation.WorkFlowId == (int)WorkflowStatus.Waiting)
                        ((ShellMasterDetailContainer)_shell).AddPageWithMetaDataWithHeader<ConsultationThreadPageModel>($"{new Guid("91fe4457-bc9e-4407-bf86-6d8da70a0a0c")}_Consultation Chat", null, "\uF086", "medication_blue.png", "Virtual", null, consultation.Id, NavigationItemTypes.Work);



                    // Holds the details entry for a completed or cancelled consultation and is
                    // later passed to SetListSource as the page to select. It stays null for every
                    // other status.
                    ShellMasterDetailContainer.CustomNavigationItemModel completed = null;
                    if (consultation.WorkFlowId == (int)WorkflowStatus.WorkListComplete)
                        completed = ((ShellMasterDetailContainer)_shell).AddPageWithMetaDataWithHeader<ProfileConsultationDetailPageModel>($"{new Guid("fe8493d3-52bf-4735-8b11-e9598669bb9a")}_Completed Details", "Details of completed consultation", "\uF00C", "medication_blue.png", null, null, null, NavigationItemTypes.WorkCompleted);
                    else if (consultation.WorkFlowId == (int)WorkflowStatus.WorkListCancelled)
                        completed = ((ShellMasterDetailContainer)_shell).AddPageWithMetaDataWithHeader<ProfileConsultationDetailPageModel>($"{new Guid("fe8493d3-52bf-4735-8b11-e9598669bb9a")}_Cancelled Details", "Details of cancelled consultation", "\uF00C", "medication_blue.png", null, null, null, NavigationItemTypes.WorkCompleted);


                    // Loads the consultation type with its children and flattens all of its
                    // workflow definitions into one list, used for read-only state and available
                    // actions.
                    var consultationTypeWorkflow = (await _repo.Database.GetAllWithChildrenAsync<ConsultationType>(o => o.Id == consultation.ConsultationTypeId, true))
                                                                         .SelectMany(o => o.ConsultationTypeWorkflows)
                                                                         .ToList();


                    // The Details entry of the Detail list; it is shown for normal workflows and
                    // hidden for vaccination search further down.
                    var detailsPage = ((ShellMasterDetailContainer)_shell).PageMetaData.Where(o => o.NavTypes.Contains(NavigationItemTypes.Detail) && o.Identifier == "Details")
                                                         .ToList()
                                                         .FirstOrDefault();

                    // Transitions reachable from the current workflow: availability rows of the
                    // matching definition, with ids of zero or below dropped. For example, a
                    // current workflow 5 whose rows list 7, 0 and 9 gives [7, 9].
                    List<int> availableWorkflows = consultationTypeWorkflow.Where(o => o.WorkflowId == consultation.WorkFlowId)
                                                                       .SelectMany(o => o.ConsultationTypeWorkflowAvailability.Select(i => i.AvailableWorkflowId))
                                                                       .Where(o => o > 0)
                                                                       .ToList();


                    // Vaccination search builds no action entries and goes to the else branch
                    // instead.
                    if (consultation.WorkFlowId != (int)WorkflowStatus.VaccinationSearchCreate)
                    {
                        // An action is offered for each available workflow definition that has at
                        // least one role row with CanExecute true; those role rows are not
                        // filtered by user here.
                        var workflows = new ObservableCollection<ConsultationTypeWorkflow>(consultationTypeWorkflow.Where(o => availableWorkflows.Contains(o.WorkflowId) && o.RoleConsultationTypeWorkflows.Any(q => q.CanExecute == true)).ToList());
                        // Read-only when the current workflow's Workflow.IsActiveStatus is false.
                        // A missing definition, missing Workflow or null flag falls back to true
                        // through ??, which leaves the consultation editable.
                        _selectedUser.ConsultationReadOnly = !(consultationTypeWorkflow.FirstOrDefault(o => o.WorkflowId == consultation.WorkFlowId)?.Workflow?.IsActiveStatus ?? true);


                        // Workflows that have their own status page get no action entry, except
                        // RequestPractitioner, which is kept.
                        foreach (var workflow in workflows.Where(o => !WorkflowToShowStatusPage.Contains(o.WorkflowId) || o.WorkflowId == (int)WorkflowStatus.RequestPractitioner))
                        {

                            // Reuses any header ending in "Actions"; otherwise builds "N. Actions"
                            // from the count of distinct non-empty headers. For example, headers
                            // "1. Info", "2. Forms" and "2. Forms" give "2. Actions".
                            var existGroup = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(o => o.GroupHeader != null && o.GroupHeader != "" && o.GroupHeader.EndsWith("Actions"));
                            string group = existGroup?.GroupHeader ?? ((((ShellMasterDetailContainer)_shell).PageMetaData.Select(o => o.GroupHeader)
                                                                                            .Where(o => o != null && o != "")
                                                                                            .Distinct()
                                                                                            .Count()).ToString() + $". Actions");

                            // Defaults are this icon and the workflow's name. The switch gives
                            // Complete and Cancel fixed labels and sets a specific icon for each
                            // of the three listed statuses.
                            string icon = "\uF0E7";
                            var workflowText = workflow.Workflow.Name;
                            switch (workflow.WorkflowId)
                            {
                                case (int)WorkflowStatus.RequestPractitioner:
                                    icon = "\uF0F0";
                                    break;
                                case (int)WorkflowStatus.WorkListComplete:
                                    icon = "\uF058";
                                    workflowText = "Complete";
                                    break;
                                case (int)WorkflowStatus.WorkListCancelled:
                                    icon = "\uF05E";
                                    workflowText = "Cancel";
                                    break;
                            }

                            ((ShellMasterDetailContainer)_shell).AddPageWithMetaDataWithHeader<ProfileBuilderPageModel>($"{Guid.NewGuid()}_{workflowText}", null, icon, "medication_blue.png", group, new Command(async () =>
                            {
                                // The command body begins here. Execution stops when
                                // HasUnsavedChanges reports pending changes.
                                if (await HasUnsavedChanges(true, false)) return;

                                // Cancelling needs confirmation. Any result other than "Yes",
                                // including the sheet's cancel button, aborts.
                                if (workflow.WorkflowId == (int)WorkflowStatus.WorkListCancelled)
                                {
                                    var res = await UserDialogs.Instance.ActionSheetAsync("Are you sure you would like to cancel this consultation",
                                                                                          "Cancel",
                                                                                          null,
                                                                                          null,
                                                                                          "Yes",
                                                                                          "No");
                                    if (res != "Yes")
                                        return;
                                }

                                // A null AllRequiredFieldsCapturedBeforeExecute counts as false.
                                // When it is true, every validation must pass before the
                                // transition runs.
                                if (workflow.Workflow.AllRequiredFieldsCapturedBeforeExecute.GetValueOrDefault())
                                {
                                    if (!await AllValidationsPassed(true))
                                    {
                                        return;
                                    }
                                }

                                // Re-reads the consultation by the captured id at execute time. No
                                // row means it has not been saved locally yet, so the user is
                                // asked to save first.
                                var consultationDb = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(o => o.Id == consultationId).FirstOrDefaultAsync();

                                if (consultationDb == null)
                                {
                                    UserDialogs.Instance.Toast("You first have to save the consultation.");
                                    return;
                                }

                                // The workflow's message is shown as a non-awaited alert, so the
                                // transition continues while it is displayed.
                                if (!string.IsNullOrEmpty(workflow.Workflow.Message))
                                    UserDialogs.Instance.Alert(workflow.Workflow.Message, workflow.Workflow.Name);

                                _shell.SetIsPresented(false);
                                Loading = true;

                                // RequestPractitioner sets the local status to Queued rather than
                                // its own id. It then saves, re-sends the selection message and
                                // returns without a sync action, sync call or toast.
                                if (workflow.WorkflowId == (int)WorkflowStatus.RequestPractitioner)
                                {
                                    consultationDb.WorkFlowId = (int)WorkflowStatus.Queued;
                                    consultationDb.Datestamp = DateTime.Now;

                                    await _repo.InsertOrUpdate(consultationDb);

                                    MessagingCenter.Instance.Send<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedConsultation", dat);

                                    _shell.SetIsPresented(false);

                                    return;
                                }

                                // Every other transition queues an UpdateWorkFlowStatus sync
                                // action carrying the target workflow id as ExtraData, then
                                // updates the local row to that id.
                                var syncAction = new SyncAction
                                {
                                    CustomSyncType = Constants.CustomSyncActions.UpdateWorkFlowStatus,
                                    AffectedId = consultationId,
                                    ExtraData = workflow.WorkflowId.ToString(),
                                    FromBroker = false,
                                    Priority = 2
                                };

                                await _repo.Insert(syncAction);

                                consultationDb.WorkFlowId = workflow.WorkflowId;
                                consultationDb.Datestamp = DateTime.Now;


                                await _repo.InsertOrUpdate(consultationDb);

                                // Completing in the practitioner app skips the immediate sync and
                                // goes home instead. In every other case data is synced by
                                // consultation id and patient id.
                                Boolean navToHome = false;
                                if (workflow.WorkflowId == (int)WorkflowStatus.WorkListComplete)
                                {
                                    if (!_selectedUser.IsPatientApp)
                                    {
                                        navToHome = true;
                                    }
                                    else
                                        await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?> { new Guid?(consultationDb.Id), consultationDb.PatientId });
                                }
                                else
                                {
                                    await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?> { new Guid?(consultationDb.Id), consultationDb.PatientId });
                                }

                                // Completion also queues a FullConsultation download grouped by
                                // the consultation id and triggers background sync, so the
                                // server's final copy is fetched.
                                if (workflow.WorkflowId == (int)WorkflowStatus.WorkListComplete)
                                {
                                    var consultationDownload = new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.Consultation), Constants.CustomSyncActions.FullConsultation)
                                    {
                                        GroupingId = consultationId,
                                        AffectedId = consultationId
                                    };
                                    await _repo.Insert(consultationDownload);
                                    _repo.TriggerBackgroundSync();
                                }

                                Loading = false;


                                // Loading is already cleared here. Completion in the practitioner
                                // app returns home; any other transition re-sends the selection
                                // message with the original model.
                                if (navToHome)
                                {
                                    HomeCommand.Execute(null);
                                }
                                else
                                    MessagingCenter.Instance.Send<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedConsultation", dat);


                                // Shown after either navigation path.
                                UserDialogs.Instance.Toast("Successfully updated");

                            }), null, NavigationItemTypes.WorkCompleted, NavigationItemTypes.Work);
                        }

                        // For every non-vaccination workflow the Details entry is made visible
                        // after the actions are added.
                        if (detailsPage != null)
                            detailsPage.IsHidden = false;
                    }
                    else
                    {
                        // Vaccination search is always editable, hides Details and gets no action
                        // entries.
                        _selectedUser.ConsultationReadOnly = false;
                        if (detailsPage != null)
                            detailsPage.IsHidden = true;
                    }

                    // Heartbeats run for WaitingForPractitioner and VideoCall, and only if the
                    // shared timerStarted flag shows no timer running. One heartbeat is sent at
                    // once, then one every 30 seconds.
                    if (consultation.WorkFlowId == (int)WorkflowStatus.WaitingForPractitioner ||
                       consultation.WorkFlowId == (int)WorkflowStatus.VideoCall)
                    {
                        if (!timerStarted)
                        {
                            practitionerOfflineCount = 0;
                            timerStarted = true;

                            await PerformHeartBeatCall(consultation.Id);

                            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
                            {
                                // The timer checks the most recently loaded consultation. It stops
                                // once no consultation is selected or that consultation leaves the
                                // waiting and video statuses.
                                // On stop, it resets the flag and the offline counter so a later
                                // selection can start a new timer.
                                var current = _heartbeatConsultation;
                                // Example: after the user selects another consultation, current.Id
                                // no longer equals ConsultationId, so isWaiting is false and the
                                // timer stops. The status is read from the last loaded
                                // consultation, not re-queried from the database.
                                var isWaiting = _selectedUser.ConsultationId != null && _selectedUser.ConsultationId != Guid.Empty && current != null && current.Id == _selectedUser.ConsultationId && (current.WorkFlowId == (int)WorkflowStatus.VideoCall || current.WorkFlowId == (int)WorkflowStatus.WaitingForPractitioner);
                                if (isWaiting)
                                {
                                    // The heartbeat runs on the thread pool without being awaited,
                                    // so the timer callback returns at once; returning true
                                    // schedules the next tick.
                                    var task = Task.Run(async () =>
                                    {
                                        await PerformHeartBeatCall(current.Id);
                                    });
                                }
                                else
                                {
                                    timerStarted = false;
                                    practitionerOfflineCount = 0;
                                }
                                return isWaiting;
                            });
                        }
                    }

                    // Status-page workflows open the Work list, selecting the video entry for
                    // VideoCall or the chat entry for the waiting statuses. selectedPage stays
                    // null when no entry matches or for any other listed status.
                    if (WorkflowToShowStatusPage.Contains(consultation.WorkFlowId))
                    {
                        ShellMasterDetailContainer.CustomNavigationItemModel selectedPage = null;
                        if (consultation.WorkFlowId == (int)WorkflowStatus.VideoCall)
                            selectedPage = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().FirstOrDefault(o => o.NavTypes.Contains(NavigationItemTypes.Work) &&
                                                                                            o.Identifier.EndsWith("Consultation Video"));
                        if (consultation.WorkFlowId == (int)WorkflowStatus.WaitingForPractitioner || consultation.WorkFlowId == (int)WorkflowStatus.Waiting)
                            selectedPage = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().FirstOrDefault(o => o.NavTypes.Contains(NavigationItemTypes.Work) &&
                                                                                            o.Identifier.EndsWith("Consultation Chat"));

                        // All other statuses open the WorkCompleted list with the completed or
                        // cancelled details entry, which is null for other statuses.
                        _shell.SetListSource(NavigationItemTypes.Work, true, selectedPage, false, true);
                    }
                    else
                        _shell.SetListSource(NavigationItemTypes.WorkCompleted, true, completed, false, true);
                }
                else
                {
                    // New-patient mode keeps the chosen person and consultation type, clears the
                    // consultation and batch ids, shows the Detail list and leaves it editable.
                    IsNewPatient = true;
                    _selectedUser.SelectedPatientId = dat.PersonId;
                    _selectedUser.ConsultationId = null;
                    _selectedUser.ConsultationBatchId = null;
                    _selectedUser.ConsultationTypeId = dat.ConsultationTypeId;
                    IsPatientSelected = false;
                    ShowProjects = true;
                    IsConsultationSelected = true;

                    _shell.SetListSource(NavigationItemTypes.Detail, true, null, true, false);
                    _selectedUser.ConsultationReadOnly = false;
                }

                // Runs after either branch. Loading is cleared only once LoadUser has finished.
                await LoadUser(false);
                Loading = false;
                }
                catch (Exception ex)
                {
                    // Any failure clears Loading so the page does not stay busy; the exception is
                    // only written to debug output.
                    Loading = false;
                    System.Diagnostics.Debug.WriteLine(ex);
                }

            });
        }


    }
}
