/*
 * Prunes old, server-created patient data from the local SQLite cache while keeping anything still
 * waiting to sync. ClearCache picks candidate patients, drops any named by an unprocessed
 * SyncAction, then works through them in batches of up to 100. For each batch it calls
 * DeleteConsultations, which removes the questionnaire answers and documents tied to those
 * consultations before the consultation rows. It then deletes the patient-level documents,
 * addresses, contact details, next of kin and patient rows. Afterwards it removes old bookings,
 * broadcasts a refresh message and starts a background sync.
 */
namespace DorveLor.Bootstrap
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using SQLite;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    /// <summary>
    /// Cache helper.
    /// </summary>
    public class CacheHelper
    {
        /// <summary>
        /// Deletes the consultations of the given patients.
        /// </summary>
        /// <returns>The cache clear results.</returns>
        /// <param name="_repo">Repo.</param>
        /// <param name="currentUserId">Current user identifier.</param>
        /// <param name="olderThan">Older than.</param>
        /// <param name="patientIds">Patient identifiers.</param>
        /// <param name="oustandingSync">Oustanding sync.</param>
        public static async Task<CacheClearResults> DeleteConsultations(Torretec.Interfaces.IRepoService<SQLiteAsyncConnection> _repo, Guid currentUserId, DateTime? olderThan, List<object> patientIds, List<Torretec.Common.Sync.SyncAction> oustandingSync)
        {
            CacheClearResults results = new CacheClearResults();

                // Candidates are consultations for the given patients dated at or before olderThan
                // that have ServerCreated set; only their ids are kept.
                var consultationIds = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(o => o.Datestamp <= olderThan && patientIds.Contains(o.PatientId) && (o.ServerCreated)).ToListAsync()).Select(o => o.Id).ToList();

                foreach (var sync in oustandingSync)
                {
                    // A consultation is kept when an unprocessed sync action names it as
                    // AffectedId or GroupingId, so local changes not yet sent are not deleted.
                    var toSkip = consultationIds.Where(o => sync.AffectedId == o || sync.GroupingId == o).ToList();
                    if (toSkip.Count > 0)
                    {
                        foreach (var skip in toSkip)
                            consultationIds.Remove(skip);
                    }
                }            

                // Child rows are found through the consultation ids collected here, so they are
                // removed before the consultation rows.
                results.ConsultationRelated += await RemoveQuestionnaireGroupAnswers(_repo, consultationIds);            

                // Consultation ids are boxed to object because RemoveDocsByReference matches them
                // against ReferenceId as objects.
                results.DocumentCount += await RemoveDocsByReference(_repo, consultationIds.Select(o => (object)o).ToList());

                await _repo.Database.DeleteAllIdsAsync<CYVOVAN.Core.Models.Mobile.Consultation>(consultationIds.Select(o => (object)o).ToList());

                // The count is taken after skipping, so it reflects only the consultations
                // actually passed to the delete.
                results.ConsultationCount += consultationIds.Count;

            return results;
        }

        /// <summary>
        /// Deletes the consultation Questionnaire Group Answers
        /// </summary>
        /// <returns>The deleted items count.</returns>
        /// <param name="_repo">Repository</param>
        /// <param name="consultationIds">Consultation identifiers.</param>
        /// <param name="patientId">Patient identifier.</param>
        private static async Task<int> RemoveQuestionnaireGroupAnswers(Torretec.Interfaces.IRepoService<SQLiteAsyncConnection> _repo, List<Guid> consultationIds, Guid? patientId = null)
        {
            // ConsultationId on the answer table is a nullable Guid, so the ids are converted to
            // Guid? for the Contains test in the query.
            var nullableconsultationIds = consultationIds.Select(o => (Guid?)o).ToList();

            // When patientId is null the PartyId clause never matches, and only
            // consultation-linked group answers are selected.
            var groupAnswerIds = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.QuestionnaireGroupAnswer>().Where(o => nullableconsultationIds.Contains(o.ConsultationId) || (patientId != null && o.PartyId == patientId)).ToListAsync())
                    .Select(o => o.Id)
                    .ToList();

            // Property item answers are found through their parent group answer ids and deleted
            // before those parents.
            var propertyItemAnswers = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.QuestionnaireItemPropertyItemAnswer>().Where(o => groupAnswerIds.Contains(o.QuestionnaireGroupAnswerId)).ToListAsync())
                .Select(o => (object)o.Id)
                .ToList();
            
            await _repo.Database.DeleteAllIdsAsync<CYVOVAN.Core.Models.Mobile.QuestionnaireItemPropertyItemAnswer>(propertyItemAnswers);
            await _repo.Database.DeleteAllIdsAsync<CYVOVAN.Core.Models.Mobile.QuestionnaireGroupAnswer>(groupAnswerIds.Select(o => (object)o).ToList());

            // The returned count is the number of property item answers deleted; the group answer
            // rows are not counted.
            return propertyItemAnswers.Count;
        }

        /// <summary>
        /// Removes the docs by reference.
        /// </summary>
        /// <returns>The docs by reference.</returns>
        /// <param name="_repo">Repo.</param>
        /// <param name="referenceId">Reference identifier.</param>
        private static async Task<int> RemoveDocsByReference(Torretec.Interfaces.IRepoService<SQLiteAsyncConnection> _repo, List<object> referenceId)
        {
            // Reference ids may be consultation or patient ids; only server-created cabinet
            // entries match.
            var digitalCabinets = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.DigitalCabinet>().Where(o => referenceId.Contains(o.ReferenceId) && (o.ServerCreated)).ToListAsync());
            // Several cabinet entries can point at the same document, so the document ids are
            // de-duplicated before lookup.
            var digitalCabinetDocumentIds = digitalCabinets.Select(o => (object)o.DigitalCabinetDocumentId).Distinct().ToList();            
            var digitalCabinetDocuments = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.DigitalCabinetDocument>().Where(o => digitalCabinetDocumentIds.Contains(o.Id) && (o.ServerCreated)).ToListAsync();

            foreach (var doc in digitalCabinetDocuments)
            {
                // Any failure while deleting a file is swallowed, so the remaining files are still
                // processed and the database rows below are still deleted.
                try
                {
                    // Documents with no file path have nothing on disk to remove.
                    if (string.IsNullOrEmpty(doc.FilePath)) continue;
                    var fileBlob = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(doc.FilePath);
                    if (fileBlob != null)
                    {
                        // The resolved path from PCLStorage is deleted through System.IO.FileInfo.
                        System.IO.FileInfo fi = new System.IO.FileInfo(fileBlob.Path);
                        fi.Delete();
                    }
                }
                catch (Exception) { }
            }

            // Document rows are deleted before the cabinet rows that reference them.
            await _repo.Database.DeleteAllIdsAsync<CYVOVAN.Core.Models.Mobile.DigitalCabinetDocument>(digitalCabinetDocuments.Select(o => (object)o.Id).ToList());

            await _repo.Database.DeleteAllIdsAsync<CYVOVAN.Core.Models.Mobile.DigitalCabinet>(digitalCabinets.Select(o => (object)o.Id).ToList());

            // The result counts cabinet entries, not distinct documents; two entries sharing one
            // document add 2.
            return digitalCabinets.Count;
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        /// <returns>The cache.</returns>
        /// <param name="_repo">Repo.</param>
        /// <param name="currentUserId">Current user identifier.</param>
        /// <param name="olderThan">Older than.</param>
        /// <param name="showProgress">If set to <c>true</c> show progress.</param>
        public static async Task<CacheClearResults> ClearCache(Torretec.Interfaces.IRepoService<SQLiteAsyncConnection> _repo, Guid currentUserId, DateTime? olderThan, bool showProgress, bool onlyWithCompleted = false)
        {            
            // progressRemaining holds a percentage from 0 to 95; the last 5 percent covers the
            // booking cleanup.
            IProgressDialog progressDialog = null;
            double progressRemaining = 0;

                // The dialog's cancel action only hides the dialog.
                if (showProgress)
                    progressDialog = UserDialogs.Instance.Progress("Maintenance running - please wait...", () => progressDialog.Hide(), "cancel");
                
                // Unprocessed sync actions are loaded once and used to filter both the patient
                // list here and the consultation lists in every batch.
                var oustandingSync = await _repo.Database.Table<Torretec.Common.Sync.SyncAction>().Where(o => o.Processed == false).ToListAsync();
                CacheClearResults results = new CacheClearResults();

                //Remove Patients that have no outstanding consultations unless they have outstanding bookings for them
                List<Guid> patients = new List<Guid>();
                // In this mode a patient qualifies only with a completed server-created
                // consultation up to olderThan, no incomplete one in that range, and no booking
                // starting at or after olderThan.
                if (onlyWithCompleted)
                {
                    var incomplete = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(o => o.Datestamp <= olderThan && o.WorkFlowId != (int)CYVOVAN.Core.Models.ConsultationWorkFlow.COMPLETED && o.ServerCreated).ToListAsync()).Select(o => o.PatientId).ToList();
                    var exclBookings = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.ScheduledBooking>().Where(o => o.StartTime >= olderThan && o.PartyId != null).ToListAsync()).Select(o => o.PartyId).ToList();
                    patients = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(o => o.Datestamp <= olderThan && o.WorkFlowId == (int)CYVOVAN.Core.Models.ConsultationWorkFlow.COMPLETED && o.ServerCreated).ToListAsync()).Select(o => o.PatientId).ToList().Where(o => !incomplete.Contains(o) && !exclBookings.Contains(o)).ToList();
                }
                else
                {
                    // Otherwise every server-created patient except the current user is a
                    // candidate.
                    patients = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Patient>().Where(o => o.Id != currentUserId && o.ServerCreated).ToListAsync()).Select(o => o.Id).ToList();
                }

                //Now tag all excluded patients (all related records should be skipped) NOTE: Patient ID's are using PartyId (patient ID)
                foreach (var sync in oustandingSync)
                {
                    // A patient whose id matches a pending sync action's AffectedId or GroupingId
                    // is dropped, and so are all of that patient's related records.
                    var toSkip = patients.Where(o => sync.AffectedId == o || sync.GroupingId == o).ToList();
                    if (toSkip.Count > 0)
                    {
                        foreach (var skip in toSkip)
                            patients.Remove(skip);
                    }
                }                

                // patientsRemaining is the number of patients already processed, which also serves
                // as the Skip offset for the next batch.
                int patientsRemaining = 0;
                int batchSize = 100;

                // The first batch is capped at the list size; with 30 patients batchSize becomes
                // 30, and with none it becomes 0 and the loop is skipped.
                if ((patientsRemaining + batchSize) > patients.Count)
                    batchSize = patients.Count - patientsRemaining;

                // Example with 250 patients: batches of 100, 100 and 50, after which batchSize
                // drops to 0 and the loop ends.
                while (batchSize > 0)
                {
                    var batchPatientIds = patients.Skip(patientsRemaining).Take(batchSize).ToList();
                    // Consultations are removed for every patient in the batch, before the patient
                    // list is narrowed by the patient's own Datestamp.
                    var batchResults = await CacheHelper.DeleteConsultations(_repo, currentUserId, olderThan, batchPatientIds.Select(o => (object)o).ToList(), oustandingSync);

                    results.DocumentCount += batchResults.DocumentCount;
                    results.ConsultationCount += batchResults.ConsultationCount;
                    results.ConsultationRelated += batchResults.ConsultationRelated;

                    //Only keep the patients old enough to be removed
                    batchPatientIds = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Patient>().Where(o => batchPatientIds.Contains(o.Id) && o.Datestamp <= olderThan && o.Id != currentUserId && o.ServerCreated).ToListAsync()).Select(o => o.Id).ToList();

                    // From here on only patients dated at or before olderThan, other than the
                    // current user, are deleted; their own documents go first.
                    results.DocumentCount += await RemoveDocsByReference(_repo, batchPatientIds.Select(o => (object)o).ToList());

                    //Remove Addresses                    
                    var addressIds = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Address>().Where(o => batchPatientIds.Contains(o.Id) && (o.ServerCreated)).ToListAsync()).Select(o => (object)o.Id).ToList();
                    // Addresses, contact details and next of kin are matched by their own Id
                    // against the patient ids.
                    await _repo.Database.DeleteAllIdsAsync<CYVOVAN.Core.Models.Mobile.Address>(addressIds);

                    var emailIds = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.ContactDetail>().Where(o => batchPatientIds.Contains(o.Id) && (o.ServerCreated)).ToListAsync()).Select(o => (object)o.Id).ToList();
                    // Contact detail rows are selected by the same id rule as addresses.
                    await _repo.Database.DeleteAllIdsAsync<CYVOVAN.Core.Models.Mobile.ContactDetail>(emailIds);

                    var nextOfKins = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.NextOfKin>().Where(o => batchPatientIds.Contains(o.Id) && (o.ServerCreated)).ToListAsync();
                    var nextOfKinIds = nextOfKins.Select(o => (object)o.Id).ToList();                                     
                    // Next of kin rows are deleted before the patient rows.
                    await _repo.Database.DeleteAllIdsAsync<CYVOVAN.Core.Models.Mobile.NextOfKin>(nextOfKinIds);

                    //Remove patient 
                    await _repo.Database.DeleteAllIdsAsync<CYVOVAN.Core.Models.Mobile.Patient>(batchPatientIds.Select(o => (object)o).ToList());

                    // Advancing by batchSize before recomputing it makes the final batch the
                    // remainder: 200 processed of 250 gives a last batch of 50.
                    patientsRemaining += batchSize;
                    // Progress scales to 95; for 250 patients it reads 38, 76 and then 95.
                    progressRemaining = ((double)patientsRemaining / patients.Count) * 95;
                    if ((patientsRemaining + batchSize) > patients.Count)
                        batchSize = patients.Count - patientsRemaining;

                    if (progressDialog != null)
                        progressDialog.PercentComplete = (int)Math.Round(progressRemaining, 0);

                    // PatientCount uses the narrowed batch, so patients whose consultations were
                    // removed but whose record was kept are not counted.
                    results.PatientCount += batchPatientIds.Count;
                }

                // The loop may leave a rounded value, so progress is set to 95 before the booking
                // step.
                if (progressDialog != null)
                    progressDialog.PercentComplete = 95;

                //Cleanup Bookings
                var deleteBookings = (await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.ScheduledBooking>().Where(o => o.StartTime <= olderThan).ToListAsync()).Select(o => (object)o.Id);
                // Bookings starting at or before olderThan are deleted for all parties, whether or
                // not their patient was removed.
                await _repo.Database.DeleteAllIdsAsync<CYVOVAN.Core.Models.Mobile.ScheduledBooking>(deleteBookings);
                
                if (progressDialog != null)
                    progressDialog.Hide();

                // Guid.Empty is sent with the refresh message instead of a single patient id.
                MessagingCenter.Instance.Send("PatientUpdatedMessage", "RefreshPatient", Guid.Empty);                

                // A background sync is triggered once the local deletions are complete.
                _repo.TriggerBackgroundSync();
                
                return results;
        }

        /// <summary>
        /// Clear Cache Scheduled Booking
        /// </summary>
        /// <returns>The cache scheduled booking.</returns>
        /// <param name="_repo">Repo.</param>
        /// <param name="currentUserId">Current user identifier.</param>
        /// <param name="olderThan">Older than.</param>
        public static async Task ClearCacheScheduledBooking(Torretec.Interfaces.IRepoService<SQLiteAsyncConnection> _repo, Guid currentUserId, DateTime? olderThan)
        {
            // The cutoff is midnight at the start of today in local time.
            var now = DateTime.Now.Date;
            // Bookings with no StartTime are excluded; any starting at or before the cutoff are
            // selected.
            var scheds = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.ScheduledBooking>().Where(o => o.StartTime != null && o.StartTime <= now).ToListAsync();
            foreach (var sched in scheds)
            {
                 // Each matching booking is deleted with its own call.
                 await _repo.Database.DeleteAsync(sched);
            }
        }
    }
}
