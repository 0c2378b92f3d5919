/*
 * Moves the open consultation between workflow states: a status chosen by id, completion with or
 * without waiting on sync, and a virtual consultation flag. Each handler loads the Consultation
 * row for ConsultationId and sets its WorkFlowId. All but the virtual flag record the change as an
 * UpdateWorkFlowStatus sync action, with Priority 2 for a prepended workflow and 3 for the target
 * state. The two syncing handlers sync by consultation, patient and questionnaire answer ids, then
 * send a PatientSelectedMessage carrying the patient and consultation ids. The virtual flag
 * instead posts to the web API and updates the local row only when the call succeeds.
 */
using ButtonCircle.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using DorveLor.Core.Helpers;
using DorveLor.Core.Navigation.Containers;
using Torretec.Common;
using Plugin.Media;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Media.Abstractions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.DataControls.DataForm;
using Acr.UserDialogs;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.Media;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Repository;
using Repository.Interfaces;
using Repository.Models.ViewModels;
using Telerik.Windows.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Device = Xamarin.Forms.Device;
using Image = Xamarin.Forms.Image;
using CYVOVAN.Core.Models.Mobile;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Label = Xamarin.Forms.Label;
using Microsoft.CSharp;
using Microsoft.CSharp.RuntimeBinder;
using Patient = CYVOVAN.Core.Models.Mobile.Patient;
using Path = System.IO.Path;
using Stream = System.IO.Stream;
using Task = System.Threading.Tasks.Task;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataGrid.Commands;
using Acr.UserDialogs.Infrastructure;
using Torretec.Common.FormBuilder;
using EntryCell = Xamarin.Forms.EntryCell;
using Telerik.XamarinForms.DataControls.Cells;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel :  FreshMvvm.FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        /// <summary>
        /// The parameter is expected as a string, for example "5", which parses to 5 and becomes
        /// both ExtraData and WorkFlowId; null or "abc" makes TryParse fail, so the method returns
        /// false before touching the database.
        /// </summary>
        async Task<bool> QOnWorkflowStatusChanged(object o)
        {
            HidePopups();

            var urgentList = new List<SyncAction>();

            var workflowId = 0;
            if (!int.TryParse(o as string, out workflowId))
                return false;

            // The query is built here and awaited on the next line; the row's PatientId feeds the
            // id list passed to both sync calls below.
            var oneId = _repo.Database.Table<Consultation>()
                .Where(c => c.Id == ConsultationId)
                .FirstOrDefaultAsync();

            var one = await oneId;

            // Runs before the status action is queued, so pending edits for the consultation,
            // patient and questionnaire group answer are sent ahead of it.
            var forceSync = await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?>()
                {ConsultationId, one.PatientId, QuestionnaireGroupAnswerId});

            // The status change is stored as a sync action rather than sent directly; ExtraData
            // carries the workflow id as text, for example "5".
            var syncWorkFlow = new SyncAction()
            {
                CustomSyncType = Constants.CustomSyncActions.UpdateWorkFlowStatus,
                AffectedId = ConsultationId,
                ExtraData = workflowId.ToString(),
                FromBroker = false,
                Priority = 3
            };

            // The action is inserted before the consultation row is modified, so both exist
            // locally when the second sync runs.
            await _repo.Insert(syncWorkFlow);
            urgentList.Add(syncWorkFlow);

            // The local row mirrors the queued status; Datestamp takes device local time.
            one.WorkFlowId = workflowId;
            one.Datestamp = DateTime.Now;
            await _repo.InsertOrUpdate(one);

            // This second pass picks up the newly inserted action and the updated consultation
            // row.
            var finalSync = await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?>()
                {ConsultationId, one.PatientId, QuestionnaireGroupAnswerId});

            MasterLoading = false;
            LoadingText = "Loading...";

            // Listeners on SelectedConsultation receive the same patient and consultation ids,
            // letting the UI reopen this consultation in its new state.
            MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation",
                new SelectedConsultationModel(one.PatientId, one.Id));

            return true;
        }

        /// <summary>
        /// Read-only consultations return false before any popup, loading or navigation change
        /// happens.
        /// </summary>
        async Task<bool> QOnConsultationCompleted(object o)
        {
            if (_patientCreds.ConsultationReadOnly)
                return false;

            HidePopups();

            ((ShellMasterDetailContainer)_shell).SetIsPresented(false);

            // The loading overlay stays up through both awaited syncs and clears before the
            // message is sent.
            MasterLoading = true;
            LoadingText = "Synchronisation in progress, please wait...";

            var oneId = _repo.Database.Table<Consultation>()
                .Where(o => o.Id == ConsultationId)
                .FirstOrDefaultAsync();

            var one = await oneId;
         

            var forceSync = await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?>()
                {ConsultationId, one.PatientId, QuestionnaireGroupAnswerId});

            var urgentList = new List<SyncAction>();

            // When a prepended workflow is set, two actions are queued for the same consultation:
            // the prepended status at Priority 2, then completion at Priority 3.
            if (_patientCreds.PrependWorkflow != null)
            {
                var syncWorkFlow = new SyncAction()
                {
                    CustomSyncType = Constants.CustomSyncActions.UpdateWorkFlowStatus,
                    AffectedId = ConsultationId,
                    ExtraData = ((int) _patientCreds.PrependWorkflow).ToString(),
                    FromBroker = false,
                    Priority = 2
                };

                await _repo.Insert(syncWorkFlow);
                urgentList.Add(syncWorkFlow);
            }

            var syncWorkFlow1 = new SyncAction()
            {
                CustomSyncType = Constants.CustomSyncActions.UpdateWorkFlowStatus,
                AffectedId = ConsultationId,
                ExtraData = ((int) WorkflowType.ConsultationCompleted).ToString(),
                FromBroker = false,
                Priority = 3
            };

            await _repo.Insert(syncWorkFlow1);
            urgentList.Add(syncWorkFlow1);


            // The enum is cast to int so the row stores the same value that was written into
            // ExtraData.
            one.WorkFlowId = (int) WorkflowType.ConsultationCompleted;
            one.Datestamp = DateTime.Now;
            await _repo.InsertOrUpdate(one);

            var finalSync = await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?>()
                {ConsultationId, one.PatientId,QuestionnaireGroupAnswerId});
          

            MasterLoading = false;
            LoadingText = "Loading...";

            MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation",
                new SelectedConsultationModel(one.PatientId, one.Id));

            return true;
        }

        /// <summary>
        /// Completes like the handler above but awaits no sync: it queues the actions, saves the
        /// row, triggers background sync and navigates home.
        /// </summary>
        async Task<bool> QOnConsultationCompletedNoSteps(object o)
        {
            if (_patientCreds.ConsultationReadOnly)
                return false;

            HidePopups();

            ((ShellMasterDetailContainer)_shell).SetIsPresented(false);

            MasterLoading = true;
            LoadingText = "Synchronisation in progress, please wait...";

            if (_patientCreds.PrependWorkflow != null)
            {
                var syncWorkFlow = new SyncAction()
                {
                    CustomSyncType = Constants.CustomSyncActions.UpdateWorkFlowStatus,
                    AffectedId = ConsultationId,
                    ExtraData = ((int) _patientCreds.PrependWorkflow).ToString(),
                    FromBroker = false,
                    Priority = 2
                };

                await _repo.Insert(syncWorkFlow);
            }

            var syncWorkFlow1 = new SyncAction()
            {
                CustomSyncType = Constants.CustomSyncActions.UpdateWorkFlowStatus,
                AffectedId = ConsultationId,
                ExtraData = ((int)WorkflowType.ConsultationCompleted).ToString(),
                FromBroker = false,
                Priority = 3
            };
            await _repo.Insert(syncWorkFlow1);

            // The row is loaded only after both actions are inserted, because its PatientId is not
            // needed for any sync id list here.
            var oneId = _repo.Database.Table<Consultation>()
                .Where(o => o.Id == ConsultationId)
                .FirstOrDefaultAsync();

            var one = await oneId;

            one.WorkFlowId = (int)WorkflowType.ConsultationCompleted;
            one.Datestamp = DateTime.Now;
            await _repo.InsertOrUpdate(one);

            // Not awaited, so the loading flags clear as soon as the call returns rather than
            // after the upload finishes.
            _repo.TriggerBackgroundSync();

            MasterLoading = false;
            LoadingText = "Loading...";

            ((MainMasterPageModel)((ShellMasterDetailContainer) _shell)._menuPage.BindingContext).HomeCommand.Execute(null);
            // The toast follows the HomeCommand navigation so the user sees confirmation on the
            // home page.
            UserDialogs.Instance.Toast("Consultation Completed",null);
            return true;
        }

        

        /// <summary>
        /// Unlike the other handlers, the status change is requested from the server and applied
        /// locally only on success.
        /// </summary>
        async Task<bool> QOnFlaggedForVirtual(object o)
        {
            if (_patientCreds.ConsultationReadOnly)
                return false;

            HidePopups();
            MasterLoading = true;
            LoadingText = "Requesting Virtual Consultation...";

            var oneId = _repo.Database.Table<Consultation>()
                .Where(o => o.Id == ConsultationId)
                .FirstOrDefaultAsync();

            var one = await oneId;
         

            // Pending local edits are pushed first so the server holds current data when it
            // processes the workflow request.
            var forceSync = await _sync.SyncDataByAffectedIdOrGroupingId(new List<Guid?>()
                {ConsultationId, one.PatientId, QuestionnaireGroupAnswerId});
    

            // Both ids travel in the query string, the status as its int value, and the
            // consultation object is posted as the body.
            var responseT = _webApi.PostAsync<object>(
                string.Format("api/workflow/updateAutoWorkflow?consultationId={0}&workflowStatusId={1}", ConsultationId,
                    (int) WorkflowType.FlaggedForVirtualConsultation), one);
            var response = await responseT;

            // On success the local WorkFlowId is set to match the server and the selection message
            // refreshes the view.
            if (response.Success == true)
            {
                UserDialogs.Instance.HideLoading();
                MasterLoading = false;
                LoadingText = "Loading...";

                one.WorkFlowId = (int)WorkflowType.FlaggedForVirtualConsultation;
                await _repo.InsertOrUpdate(one);
                ((ShellMasterDetailContainer) _shell).SetIsPresented(false);
                MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation",
                    new SelectedConsultationModel(one.PatientId, one.Id));
            }
            else
            {
                // The toast shows the string form of response Data when present, otherwise the
                // Error text.
                string message = "";
                if (response.Data != null)
                    message = response.Data.ToString();
                else
                    message = response.Error;

                MasterLoading = false;
                LoadingText = "Loading...";
                UserDialogs.Instance.Toast(message, null);
            }

            // True is returned whether the request succeeded or failed; only a read-only
            // consultation produces false.
            return true;
        }
    }
}
