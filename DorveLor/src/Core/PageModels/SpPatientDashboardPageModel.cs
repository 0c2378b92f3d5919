/*
 * Turns the server's list of a patient's consultations into locally stored sync actions and passes
 * them to the sync provider as one batch. PopulateCasesToDo reads the web API, writes two rows to
 * the repository for every consultation returned, and only after the loop calls SyncData with the
 * whole list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using FreshMvvm;
using SQLite;
using Torretec.Common.Sync;
using Torretec.Interfaces;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// The patients app's dashboard of the patient's own consultations (cases).
    /// </summary>
    public class SpPatientDashboardPageModel : FreshBasePageModel
    {
        private readonly IRepoService<SQLiteAsyncConnection> _repo;
        private readonly IWebApiComms _webApi;
        private readonly ISyncDataProvider<SyncAction> _sync;

        public SpPatientDashboardPageModel(IRepoService<SQLiteAsyncConnection> repo, IWebApiComms webApi, ISyncDataProvider<SyncAction> sync)
        {
            _repo = repo;
            _webApi = webApi;
            _sync = sync;
        }

        /// <summary>
        /// Fetches the consultations of the patient (as patient or as requester) and queues, for
        /// each, a Consultation sync and a FullConsultation download grouped under its id.
        /// </summary>
        public async Task PopulateCasesToDo(Guid patientId)
        {
            var consultations = await _webApi.GetAsync<List<Consultation>>($"api/patient/consultationsPatientsApp/{patientId}", "");
            // A failed call or a missing list ends the method before anything is stored or synced,
            // but an empty list still reaches SyncData with no actions.
            if (!consultations.Success || consultations.Data == null)
                return;

            var syncActions = new List<SyncAction>();
            foreach (var consultation in consultations.Data)
            {
                // Both ids carry the consultation's id, so two consultations give a batch of four
                // actions in pairs, and each pair shares one id.
                var consultationSync = new SyncAction(typeof(Consultation))
                {
                    GroupingId = consultation.Id,
                    AffectedId = consultation.Id
                };
                // Each action is inserted before it is added to the list, so it is already stored
                // before the batch is synced.
                await _repo.Insert(consultationSync);
                syncActions.Add(consultationSync);

                var fullConsultationSync = new SyncAction(typeof(Consultation), Bootstrap.Constants.Constants.CustomSyncActions.FullConsultation)
                {
                    GroupingId = consultation.Id,
                    AffectedId = consultation.Id
                };
                await _repo.Insert(fullConsultationSync);
                syncActions.Add(fullConsultationSync);
            }

            // There is one call for all actions, made after every insert has finished.
            await _sync.SyncData(syncActions);
        }
    }
}
