/*
 * Custom sync handlers that download medicine categories, medicines, digital cabinet entries,
 * patient banners and consultation batches from a web API into the local SQLite store. The two
 * large catalogues are handled in two steps. A count call clears the local table and queues one
 * background SyncAction per page, with SearchParams serialized into ExtraData. A lazy handler
 * later reads that JSON back, posts it and stores the returned page. The other handlers download
 * directly, and some create follow-up SyncActions and pass them straight to the sync provider;
 * every handler reports its outcome only through SyncActionWithData.Success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Torretec.Interfaces.Strategy;
using Newtonsoft.Json;
using Repository.Models;
using Repository.Models.BackendModels;
using Repository.Models.DbModels.Ext;
using DorveLor.Bootstrap.Constants;

namespace DorveLor.Bootstrap
{
    public partial class SetupCustomDownloadSyncActions : IStrategy
    {
        /// <summary>
        /// Plans the paged download of medicine categories from the total and batch size the server
        /// reports. For example, with Total 250 and BatchSize 100, the loop queues actions with
        /// StartCount 0, 100 and 200, each asking for 100 rows, so the last page covers rows 200 to
        /// 249. The method returns false only when the count call fails.
        /// </summary>
        public async Task<ISyncActionWithData> SetupData(SyncAction o, IWebApiComms _comms, IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, ISyncDataProvider<SyncAction> _sync)
        {
            // The local categories are wiped only after the count request succeeds. If that
            // request fails, the stored table is kept until a later run succeeds.
            var projectSettings = await _comms.GetAsync<JsonBatchingCount>("api/medicine/batchingCategoryCount");
            if (projectSettings.Success)
            {
                await _repoProvider.Database.DeleteAllAsync<MedicineCategory>();

                for (var startCount = 0; startCount < projectSettings.Data.Total; startCount += projectSettings.Data.BatchSize)
                {
                    // Each page becomes its own MedicineCategoryBatch action with the caller's
                    // GroupingId. SetupLazyData deserializes the SearchParams written here, so the
                    // two must keep the same shape. Only the id and name columns are requested.
                    var medicineBatch = new Torretec.Common.Sync.SyncAction(typeof(MedicineCategory), Constants.Constants.CustomSyncActions.MedicineCategoryBatch)
                    {
                        GroupingId = o.GroupingId,
                        ExtraData = JsonConvert.SerializeObject(new SearchParams
                        {
                            StartCount = startCount,
                            PageSize = projectSettings.Data.BatchSize,
                            SelectedColumns = new List<string>() { "id", "name" },
                            Filters = new List<PropertyFilters>(),
                            Sort = new PropertySort()
                        }),
                        Priority = 99999,
                        Background = true
                    };
                    await _repoProvider.InsertOrUpdate(medicineBatch);
                }

                // Every page action is written to the repository before this single trigger call,
                // which runs once after all pages are queued.
                _repoProvider.TriggerBackgroundSync();

                return new SyncActionWithData
                {
                    Success = true
                };
            }
            return new SyncActionWithData
            {
                Success = false
            };
        }


        /// <summary>
        /// Handles one page queued by SetupData. The SearchParams from ExtraData are sent as the
        /// POST body, and the selected project id is passed in a dictionary under the key project.
        /// Each returned category is marked ServerCreated and upserted. An empty page still counts
        /// as success, and together the pages refill the table that SetupData cleared.
        /// </summary>
        public async Task<ISyncActionWithData> SetupLazyData(SyncAction o, IWebApiComms _comms, IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, ISyncDataProvider<SyncAction> _sync)
        {
            var result = await _comms.PostAsync<List<MedicineCategory>>("api/medicine/lazyCategory",
                JsonConvert.DeserializeObject<SearchParams>(o.ExtraData), "",
                new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });

            if (result.Success)
            {
                foreach (var category in result.Data)
                {
                    category.ServerCreated = true;
                    await _repoProvider.InsertOrUpdate(category);
                }

                return new SyncActionWithData
                {
                    Success = true
                };
            }
            return new SyncActionWithData
            {
                Success = false
            };
        }
        /// <summary>
        /// Plans medicine pages the same way SetupData plans categories, but uses the batchingCount
        /// endpoint and the MedicineBatch action kind. Each page also requests the
        /// medicineCategoryId column along with id and name.
        /// </summary>
        public async Task<ISyncActionWithData> SetupMedicineData(SyncAction o, IWebApiComms _comms, IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, ISyncDataProvider<SyncAction> _sync)
        {
            // The local medicines are wiped only after the count request succeeds. If that
            // request fails, the stored table is kept until a later run succeeds.
            var projectSettings = await _comms.GetAsync<JsonBatchingCount>("api/medicine/batchingCount");
            if (projectSettings.Success)
            {
                await _repoProvider.Database.DeleteAllAsync<Medicine>();

                for (var startCount = 0; startCount < projectSettings.Data.Total; startCount += projectSettings.Data.BatchSize)
                {
                    var medicineBatch = new Torretec.Common.Sync.SyncAction(typeof(Medicine), Constants.Constants.CustomSyncActions.MedicineBatch)
                    {
                        GroupingId = o.GroupingId,
                        ExtraData = JsonConvert.SerializeObject(new SearchParams
                        {
                            StartCount = startCount,
                            PageSize = projectSettings.Data.BatchSize,
                            SelectedColumns = new List<string>() { "id", "name", "medicineCategoryId" },
                            Filters = new List<PropertyFilters>(),
                            Sort = new PropertySort()
                        }),
                        Priority = 99999,
                        Background = true
                    };
                    await _repoProvider.InsertOrUpdate(medicineBatch);
                }

                _repoProvider.TriggerBackgroundSync();

                return new SyncActionWithData
                {
                    Success = true
                };
            }
            return new SyncActionWithData
            {
                Success = false
            };
        }

        /// <summary>
        /// Medicine counterpart of SetupLazyData: it posts one page's SearchParams to the lazy
        /// endpoint and upserts each returned Medicine with ServerCreated set. The loop variable
        /// named category holds Medicine items.
        /// </summary>
        public async Task<ISyncActionWithData> SetupLazyMedicineData(SyncAction o, IWebApiComms _comms, IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, ISyncDataProvider<SyncAction> _sync)
        {
            var result = await _comms.PostAsync<List<Medicine>>("api/medicine/lazy",
                JsonConvert.DeserializeObject<SearchParams>(o.ExtraData), "",
                new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });

            if (result.Success)
            {
                foreach (var category in result.Data)
                {
                    category.ServerCreated = true;
                    await _repoProvider.InsertOrUpdate(category);
                }

                return new SyncActionWithData
                {
                    Success = true
                };
            }
            return new SyncActionWithData
            {
                Success = false
            };
        }

        /// <summary>
        /// Downloads the digital cabinet entries that reference o.AffectedId and stores each one.
        /// It then creates one DigitalCabinetDocument SyncAction per entry, grouped under that same
        /// AffectedId, and runs them at once through _sync.SyncData. A null AffectedId is reported
        /// as success with no request made. Two entries that point to the same document id produce
        /// two document actions.
        /// </summary>
        public async Task<ISyncActionWithData> SetupDigitalCabinetForCurrentPatient(SyncAction o, IWebApiComms _comms, IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, ISyncDataProvider<SyncAction> _sync)
        {
            var docsToDownload = new List<Guid>();
            if (o.AffectedId == null)
                return new SyncActionWithData
                {
                    Success = true
                };
            var projectSettingsCabinet = await _comms.GetAsync<List<DigitalCabinet>>("api/DigitalCabinet/byReference/" + o.AffectedId.ToString());
            if (projectSettingsCabinet.Success)
            {
                foreach (var dc in projectSettingsCabinet.Data)
                {
                    dc.ServerCreated = true;
                    await _repoProvider.InsertOrUpdate(dc);
                    docsToDownload.Add(dc.DigitalCabinetDocumentId);
                }
                var docSyncActions = new List<SyncAction>();
                foreach (var doc in docsToDownload)
                {
                    // GroupingId is set to the patient reference rather than to o.GroupingId.
                    // AffectedId names the document to fetch.
                    var docSync = new SyncAction(typeof(DigitalCabinetDocument)) { GroupingId = o.AffectedId, AffectedId = doc };
                    docSyncActions.Add(docSync);
                    await _repoProvider.InsertOrUpdate(docSync);
                }
                // When the server returns no entries, SyncData is not called at all.
                if (docSyncActions.Count > 0)
                    await _sync.SyncData(docSyncActions);
                return new SyncActionWithData
                {
                    Success = true
                };
            }
            return new SyncActionWithData
            {
                Success = false
            };
        }

        /// <summary>
        /// Replaces the stored banners for one patient in the selected project. A null or empty
        /// AffectedId is a success with no request. Local rows are deleted only when the server
        /// returns at least one banner, so an empty list keeps the banners already stored.
        /// </summary>
        public async Task<ISyncActionWithData> SetupBannersForCurrentPatient(SyncAction o, IWebApiComms _comms, IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, ISyncDataProvider<SyncAction> _sync)
        {
            if (o.AffectedId == null || o.AffectedId == Guid.Empty)
                return new SyncActionWithData
                {
                    Success = true
                };
            var patientPopups = await _comms.GetAsync<List<PatientBanners>>("api/patient/GetBannersForPatient/" + o.AffectedId.ToString(), "", false, false, new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
            if (patientPopups.Success)
            {
                if (patientPopups.Data.Count > 0)
                {
                    //We remove the banners we have for this patient and we insert the new ones
                    var currentBanners = await _repoProvider.Database.Table<PatientBanners>().Where(p => p.PatientId == o.AffectedId && p.ProjectId == App.SelectedProjectId).ToListAsync();
                    foreach (var curPop in currentBanners)
                        await _repoProvider.Database.DeleteAsync(curPop);
                    foreach (var newBanner in patientPopups.Data)
                    {
                        // Each banner is stamped with the local download time before it is
                        // inserted.
                        newBanner.DownloadDate = DateTime.Now;
                        await _repoProvider.Insert(newBanner);
                    }
                }
                return new SyncActionWithData
                {
                    Success = true
                };
            }
            return new SyncActionWithData
            {
                Success = false
            };
        }

        /// <summary>
        /// Rebuilds the whole consultation batch table from the batches the server offers. The
        /// table is cleared as soon as the download succeeds, before any batch is written. A failed
        /// download leaves the table untouched and returns false.
        /// </summary>
        public async Task<ISyncActionWithData> SetupConsultationsForCurrentBatch(SyncAction o, IWebApiComms _comms, IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, ISyncDataProvider<SyncAction> _sync)
        {
            //We first get all the Consultation Batches with their patients nested and the questionnaires
            var cbatches = await _comms.GetAsync<List<ConsultationBatch>>("api/consultationBatch/GetAvailableBatchesMobile");

            if (cbatches.Success)
            {
                await _repoProvider.Database.DeleteAllAsync<ConsultationBatch>();

                var batches = cbatches.Data;
                // A null Data is handled like an empty list: nothing is inserted and the result is
                // still a success.
                if (batches != null && batches.Count > 0)
                {
                    try
                    {
                        //We insert the batches Nested Which will also insert the NestedAnswers
                        await _repoProvider.Database.InsertOrReplaceAllWithChildrenAsync(batches, true);
                        //We make sure that the batches isNewBatch is false
                        foreach (var b in batches)
                        {
                            // These flags are set after the nested insert, so the batch row is
                            // written a second time to store them.
                            b.ServerCreated = true;
                            b.IsNewBatch = false;
                            await _repoProvider.InsertOrUpdate(b);

                            //We insert the synActions to download the patient(s) in this batches ( we also flag these batches so these actions will be priority)
                            var patients = new List<SyncAction>();
                            foreach (var patient in b.PatientInThisSessionIds)
                            {
                                // One PatientWithConsultations action is created per patient id in
                                // the batch, flagged FromBroker and inserted into the repository
                                // before syncing.
                                var newSyncaction2 = new SyncAction(typeof(Patient), Constants.Constants.CustomSyncActions.PatientWithConsultations) { AffectedId = patient, FromBroker = true };
                                await _repoProvider.Insert(newSyncaction2);
                                patients.Add(newSyncaction2);
                            }
                            // SyncData runs once per batch and waits until that batch's patient
                            // actions finish before its answers are stored. It is also called with
                            // an empty list when a batch has no patients.
                            await _sync.SyncData(patients);
                            // Group answers are upserted first, then each of their item answers.
                            foreach (var g in b.QuestionnaireGroupAnswers)
                            {
                                await _repoProvider.InsertOrUpdate(g);
                                foreach (var qipia in g.QuestionnaireItemPropertyItemAnswers)
                                {
                                    await _repoProvider.InsertOrUpdate(qipia);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception from the inserts, the patient sync or the answer writes
                        // ends the run with Success false. Batches written before the failure stay
                        // in the table.
                        return new SyncActionWithData
                        {
                            Success = false
                        };
                    }

                }

            }



            // Success reflects the download and the storing of the batches. An empty batch list is
            // a success, and it leaves the table empty.
            return new SyncActionWithData
            {
                Success = cbatches.Success
            };
        }

        /// <summary>
        /// Replaces all consultation batch types, nested children included, with the downloaded
        /// list. The table is cleared on any successful download, even an empty one. There is no
        /// try/catch here, so an exception from the delete or insert reaches the caller instead of
        /// producing a false result.
        /// </summary>
        public async Task<ISyncActionWithData> SetupConsultationBatchTypesForCurrentOrganisation(SyncAction o, IWebApiComms _comms, IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, ISyncDataProvider<SyncAction> _sync)
        {
            //We get all the Consultation Batche types
            var consultationBatchTypes = await _comms.GetAsync<List<ConsultationBatchType>>("api/ConsultationBatchType/GetAvailableConsultationBatchTypes");
            if (consultationBatchTypes.Success)
            {
                await _repoProvider.Database.DeleteAllAsync<ConsultationBatchType>();

                if (consultationBatchTypes.Data.Count > 0)
                {
                    await _repoProvider.Database.InsertAllWithChildrenAsync(consultationBatchTypes.Data, true);
                }
            }
            return new SyncActionWithData
            {
                Success = consultationBatchTypes.Success
            };
        }

        /// <summary>
        /// Downloads the single batch named by o.AffectedId and stores it the same way
        /// SetupConsultationsForCurrentBatch stores each batch. It does not clear the table first,
        /// so other stored batches are kept.
        /// </summary>
        public async Task<ISyncActionWithData> GetConsultationBatch(SyncAction o, IWebApiComms _comms, IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, ISyncDataProvider<SyncAction> _sync)
        {
            //We first get the Consultation Batch with its patients nested and the questionnaires
            var cbatches = await _comms.GetAsync<ConsultationBatch>($"api/consultationBatch/GetAvailableBatchDetail/{o.AffectedId}");

            if (cbatches.Success)
            {
                try
                {
                    //We insert the batches Nested Which will also insert the NestedAnswers
                    var batch = cbatches.Data;

                    //We make sure that the batches isNewBatch is false
                    batch.ServerCreated = true;
                    // Here the flags are set before the nested write, so
                    // InsertOrReplaceWithChildrenAsync already stores them. InsertOrUpdate then
                    // writes the same row again.
                    batch.IsNewBatch = false;

                    await _repoProvider.Database.InsertOrReplaceWithChildrenAsync(batch, true);
                    await _repoProvider.InsertOrUpdate(batch);

                    //We insert the synActions to download the patient(s) in this batches ( we also flag these batches so these actions will be priority)
                    var patients = new List<SyncAction>();
                    foreach (var patient in batch.PatientInThisSessionIds)
                    {
                        var newSyncaction2 = new SyncAction(typeof(Patient), Constants.Constants.CustomSyncActions.PatientWithConsultations) { AffectedId = patient, FromBroker = true };
                        await _repoProvider.Insert(newSyncaction2);
                        patients.Add(newSyncaction2);
                    }
                    // The batch's patient actions are synced before its questionnaire answers are
                    // written. This happens even when the patient list is empty.
                    await _sync.SyncData(patients);
                    foreach (var g in batch.QuestionnaireGroupAnswers)
                    {
                        await _repoProvider.InsertOrUpdate(g);
                        foreach (var qipia in g.QuestionnaireItemPropertyItemAnswers)
                        {
                            await _repoProvider.InsertOrUpdate(qipia);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception after a successful download is turned into Success false. Rows
                    // written before the failure remain stored.
                    return new SyncActionWithData
                    {
                        Success = false
                    };
                }
            }

            return new SyncActionWithData
            {
                Success = cbatches.Success
            };
        }
    }
}
