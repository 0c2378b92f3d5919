/*
 * Handles the events that make the main master page change to a patient or consultation. A
 * completed consultation is posted to the web API. On success, the local row is updated and a
 * "PatientSelectedMessage" carrying the patient and consultation ids is broadcast. On failure, a
 * sync action is passed to _sync. Tapped push notifications are resolved to a consultation,
 * directly or through a thread, and broadcast the same message. The three patient-selection
 * handlers change the shell's list source, set the shared selection flags and
 * _selectedUser.SelectedPatientId, then reload through LoadUser(false).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Forms;

using DorveLor.Core.Navigation.Containers;
using Xamarin.Essentials;
using PCLStorage;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Providers.Interfaces;
using Torretec.Interfaces;

using Repository;
using SQLite;
using System.Net.Http;
using ZXing.Mobile;
using ZXing.Net.Mobile;
using Newtonsoft.Json;
using Torretec.Common.Sync;
using Plugin.FirebasePushNotification;
using Repository.Models.ViewModels;
using Microsoft.AppCenter.Analytics;
using Plugin.FirebasePushNotification.Model;

namespace DorveLor.Core.PageModels
{
    public partial class MainMasterPageModel : FreshBasePageModel
    {
        private async void ConsultationCompleted(object sender, object o)
        {
            // The payload must be a boxed Guid. Any other object makes this cast throw, and
            // because the method is async void the exception does not reach the caller.
            var consultationId = (Guid)o;
            var consultation = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(q => q.Id == consultationId).FirstOrDefaultAsync();
            // An id with no local row ends the handler silently, with no upload and no sync.
            if (consultation == null) return;

            // The consultation id and status go in the query string, and the whole consultation is
            // sent as the body.
            var successUploaded = await _webApi.PostAsync<object>($"api/workflow/updateAutoWorkflow?consultationId={consultationId}&workflowStatusId=12", consultation);
            if (successUploaded.Success)
            {
                // This is queued on the main thread without waiting. The local status is set to
                // the same value sent to the server, but only after the server reports success.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    consultation.WorkFlowId = 12;

                    await _repo.InsertOrUpdate(consultation);

                    // The sender argument is the string "PatientSelectedMessage", and the payload
                    // pairs the consultation's patient id with its id.
                    MessagingCenter.Instance.Send<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(consultation.PatientId, consultation.Id));
                });
            }
            else
            {
                // The sync action names the consultation by its assembly-qualified type name and
                // id, and is marked FromBroker.
                SyncAction sync = new SyncAction() { FromBroker = true, MobileDbType = "Consultation", Type = typeof(CYVOVAN.Core.Models.Mobile.Consultation).AssemblyQualifiedName, AffectedId = consultation.Id };
                await _sync.SyncData(new List<SyncAction>() { sync });
            }
        }

        private async void PatientSelectedTaskCompleted(object sender, Plugin.FirebasePushNotification.FirebasePushNotificationResponseEventArgs p)
        {
            // Only the "ext" entry is read. It holds a JSON list of actions, and notifications
            // without it are ignored.
            if (p.Data.ContainsKey("ext"))
            {
                var actions = JsonConvert.DeserializeObject<List<VMMessageAction>>(p.Data["ext"].ToString());
                // Both "Consultation" and "PractitionersAvailable" actions carry a consultation id
                // in AffectedId.
                if (actions.Any(o => o.Type == "Consultation" || o.Type == "PractitionersAvailable"))
                {
                    // The id comes from the first action in the list that matched the type check.
                    Guid? consultationId = actions.First(o => o.Type == "Consultation" || o.Type == "PractitionersAvailable").AffectedId;
                    var consulation = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(o => o.Id == consultationId).FirstOrDefaultAsync();
                    if (consulation != null) MessagingCenter.Instance.Send<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(consulation.PatientId, consulation.Id));
                }

                // This check runs independently of the one above. A notification with both kinds
                // of action can broadcast two selection messages.
                if (actions.Any(o => o.Type == "ConsultationThread"))
                {
                    // The first thread action's id is read as a thread id. The thread's consultation is
                    // then looked up, so the patient can be resolved from it.
                    Guid? consultationThreaedId = actions.First(o => o.Type == "ConsultationThread").AffectedId;
                    var consulationThread = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.ConsultationThread>().Where(o => o.Id == consultationThreaedId).FirstOrDefaultAsync();
                    if (consulationThread != null)
                    {
                        // The thread's ConsultationId links to the consultation that supplies the
                        // patient id.
                        var consulation = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(o => o.Id == consulationThread.ConsultationId).FirstOrDefaultAsync();
                        if (consulation != null) MessagingCenter.Instance.Send<string, SelectedConsultationModel>("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(consulation.PatientId, consulation.Id));
                    }
                }
            }
        }

        /// <summary>
        /// Item1 is the patient id. A null Item1 compares unequal to Guid.Empty, so it takes the
        /// selected-patient branch.
        /// </summary>
        private void PatientSelectedMessage(string s, Tuple<Guid?, string> dat)
        {
            Loading = true;
            var patientId = dat.Item1;
            var selectedPageTitle = dat.Item2;
            // Grouping is switched off through the message on the main thread, before the
            // background work starts.
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send("MasterPageGroupingToggle", "Toggle", false);
            });

            // StartNew with an async lambda returns as soon as the lambda first awaits. Nothing
            // awaits the work, so the handler returns at once.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                // Guid.Empty means a new patient: the plain navigation list is shown and the
                // selected id is cleared.
                if(patientId != Guid.Empty)
                {
                   
                    _shell.SetListSource(NavigationItemTypes.MasterDetailPage, false);
                    _selectedUser.SelectedPatientId = patientId;
                    IsNewPatient = false;
                    IsPatientSelected = true;
                    ShowProjects = false;
                    // Selecting the nav item touches the UI, so it is queued on the main thread.
                    // If no page matches, SetSelectedNavItem receives null.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Loading = true;
                        // The overview page is found by suffix. For example, with
                        // PatientDisplayName "Client", an identifier ending in "Client Details"
                        // matches.
                        var patientOverView = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().FirstOrDefault(o => o.Identifier.EndsWith(App.PatientDisplayName + " Details"));
                        ((ShellMasterDetailContainer)_shell).SetSelectedNavItem(patientOverView, true);
                    });
                }
                else
                {
                    _shell.SetListSource(NavigationItemTypes.NavigationPage, false);
                    IsNewPatient = true;
                    _selectedUser.SelectedPatientId = Guid.Empty;
                    IsPatientSelected = true;
                    ShowProjects = false;
                }

                // LoadUser runs after SelectedPatientId and the flags are set, so it sees the new
                // selection.
                await LoadUser(false);

                Loading = false;

                // Outside the patient app, SetIsPresented(false) is called once loading finishes.
                if (!_selectedUser.IsPatientApp) _shell.SetIsPresented(false);
                }
                finally
                {
                    // The finally block clears Loading even when LoadUser throws.
                    Loading = false;
                }
            });
        }
        /// <summary>
        /// This follows the same flow as PatientSelectedMessage, with three differences. The
        /// grouping toggle is sent on the calling thread. _shell is cast to
        /// ShellMasterDetailContainer for the five-argument SetListSource. That cast throws if
        /// _shell is another type.
        /// </summary>
        private void PatientSelectedMessageOld(string s, Guid patientId)
        {
            Loading = true;
            MessagingCenter.Send("MasterPageGroupingToggle", "Toggle", false);
            Task.Factory.StartNew(async () =>
            {
                try
                {
                // An empty id selects the new-patient state. Any other id becomes the selected
                // patient.
                if (patientId != Guid.Empty)
                {
                    ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.MasterDetailPage, true, null, false, true);
                    _selectedUser.SelectedPatientId = patientId;
                    IsNewPatient = false;
                    IsPatientSelected = true;
                    ShowProjects = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Loading = true;
                        // The "<PatientDisplayName> Details" page is selected on the main thread,
                        // as in PatientSelectedMessage.
                        var patientOverView = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().FirstOrDefault(o => o.Identifier.EndsWith(App.PatientDisplayName + " Details"));
                        ((ShellMasterDetailContainer)_shell).SetSelectedNavItem(patientOverView, true);
                    });
                }
                else
                {
                    ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.NavigationPage, true, null, false, true);
                    IsNewPatient = true;
                    _selectedUser.SelectedPatientId = Guid.Empty;
                    IsPatientSelected = true;
                    ShowProjects = false;
                }
                // The reload happens after the selection state is set, and Loading is then cleared
                // again in the finally block.
                await LoadUser(false);
                Loading = false;
                if (!_selectedUser.IsPatientApp) ((ShellMasterDetailContainer)_shell).SetIsPresented(false);
                }
                finally
                {
                    Loading = false;
                }
            });
        }
        /// <summary>
        /// This sets the same selection state as PatientSelectedMessageOld but never selects the
        /// patient overview page, so the current detail page stays. It has no try/finally around
        /// the work.
        /// </summary>
        private void PatientSelectedMessageWithoutNavigation(string s, Guid patientId)
        {
            Loading = true;
            MessagingCenter.Send("MasterPageGroupingToggle", "Toggle", false);
            Task.Factory.StartNew(async () =>
            {
                // The branch on Guid.Empty matches the other handlers: the master-detail list for
                // a patient, the navigation list for a new one.
                if (patientId != Guid.Empty)
                {
                    ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.MasterDetailPage, true, null, false, true);
                    _selectedUser.SelectedPatientId = patientId;
                    IsNewPatient = false;
                    IsPatientSelected = true;
                    ShowProjects = false;
                }
                else
                {
                    ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.NavigationPage, true, null, false, true);
                    IsNewPatient = true;
                    _selectedUser.SelectedPatientId = Guid.Empty;
                    IsPatientSelected = true;
                    ShowProjects = false;
                }
                // Loading is cleared only after LoadUser completes.
                await LoadUser(false);
                Loading = false;
                // The shell's IsPresented is set to false only when this is not the patient app.
                if (!_selectedUser.IsPatientApp) ((ShellMasterDetailContainer)_shell).SetIsPresented(false);
            });
        }
    }
}
