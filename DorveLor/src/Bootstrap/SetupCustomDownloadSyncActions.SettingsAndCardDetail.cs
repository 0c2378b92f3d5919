/*
 * Runs two custom sync actions against shared fields _comms, _repoProvider and _sync.
 * ProjectSettingsDownload fetches the user's questionnaire group answers from the server, deletes
 * the locally stored ones that have an AppId, and saves the fetched groups and their item answers
 * marked as server created. CardDetail reads the scheduled booking named by the action's
 * AffectedId and builds follow-up sync actions for its patient and, when needed, its consultation.
 * It stores those actions and passes them to _sync in one call. Both methods report success
 * through a SyncActionWithData and rethrow any exception.
 */
using Acr.UserDialogs;
using FreshMvvm;
using Torretec.Common.Sync;
using DorveLor.Bootstrap.Constants;
using Torretec.Interfaces;
using Torretec.Interfaces.Strategy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using Repository;
using Newtonsoft.Json.Linq;

namespace DorveLor.Bootstrap
{
    public partial class SetupCustomDownloadSyncActions : IStrategy

    {
        public async Task<ISyncActionWithData> ProjectSettingsDownload(SyncAction o)
        {
            try
            {
                var resp = await _comms.GetAsync<List<QuestionnaireGroupAnswer>>("api/app/GetProjectSettingsForUser", "");
                if (resp.Success == true)
                {
                    try
                    {
                        // Only answers with a non-null AppId are removed; an exception during this
                        // cleanup is swallowed, so the server data is still inserted afterwards.
                        var deleteCurrent = await _repoProvider.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(o => o.AppId != null);
                        foreach (var qga in deleteCurrent)
                        {
                            await _repoProvider.Delete(qga);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    foreach (var qga in resp.Data)
                    {
                        qga.ServerCreated = true;
                        // Each item answer is flagged and saved before its parent group is saved.
                        foreach (var qa in qga.QuestionnaireItemPropertyItemAnswers)
                        {
                            qa.ServerCreated = true;
                            await _repoProvider.InsertOrUpdate(qa);
                        }
                        await _repoProvider.InsertOrUpdate(qga);
                    }


                    return new SyncActionWithData() { Success = true };


                }
                else
                {
                    // A failed response returns failure and leaves the stored answers untouched.
                    return new SyncActionWithData() { Success = false };

                }

            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public async Task<ISyncActionWithData> CardDetail(SyncAction o)
        {
            try
            {
                var scheduledBooking = await _repoProvider.Database.Table<ScheduledBooking>().Where(q => q.Id == o.AffectedId).FirstOrDefaultAsync();
                var syncActions = new List<SyncAction>();
                // Every follow-up action is inserted into the repository and also collected, so it
                // is both stored and run by this call.
                var sa1 = new SyncAction()
                {
                    FromBroker = true,
                    CustomSyncType = Constants.Constants.CustomSyncActions.Patient,
                    AffectedId = scheduledBooking.PartyId,
                    FriendlyName = "Scheduled Bookings"
                };
                await _repoProvider.Insert(sa1);
                syncActions.Add(sa1);
                //ADD IN THE CONSULTATION (IF WE DON'T HAVE THE LATEST)
                if (scheduledBooking.ConsultationId != null)
                {
                    var consultation = await _repoProvider.Database.Table<Consultation>().Where(o => o.Id == scheduledBooking.ConsultationId).FirstOrDefaultAsync();
                    // For example, a stored consultation stamped earlier than the booking's
                    // ConsultationDatestamp queues a full download, while an equal or later stamp
                    // skips it.
                    if (consultation==null || consultation.Datestamp < scheduledBooking.ConsultationDatestamp)
                    {
                        var sa2 = new SyncAction()
                        {
                            FromBroker = true,
                            CustomSyncType = Constants.Constants.CustomSyncActions.FullConsultation,
                            AffectedId = scheduledBooking.ConsultationId,
                            FriendlyName = "Scheduled Bookings"
                        };
                        await _repoProvider.Insert(sa2);
                        syncActions.Add(sa2);
                    }

                }
                // The Patient action always comes first in the list, followed by the
                // FullConsultation action when one was queued.
                await _sync.SyncData(syncActions);

                // Success is returned only after SyncData completes without throwing.
                return new SyncActionWithData() { Success = true };

            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
