/*
 * Registers the custom download handlers of a sync provider. Each handler is keyed by a sync type
 * name, fetches data from the web API and writes it to the local SQLite database. Run first
 * resolves the comms, repository, sync and credential services from the FreshIOC container into
 * fields, and the handlers read those fields whenever the provider later invokes them. Several
 * handlers store nothing themselves but fan out: they insert new SyncAction rows and pass them to
 * SyncData. The types they queue are ones also registered here, such as Patient, FullConsultation,
 * ScheduledBookingInitial and the medicine batch pages. A handler reports its outcome only through
 * the Success flag of the SyncActionWithData it returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.PageModels;
using DorveLor.Core.Utilities;
using DorveLor.Providers.Interfaces;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Torretec.Interfaces.Strategy;
using SQLite;
using FreshMvvm;
using DorveLor.Bootstrap.Constants;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLiteNetExtensionsAsync.Extensions;

namespace DorveLor.Bootstrap
{
    public partial class SetupCustomDownloadSyncActions : IStrategy
    {
        // Resolved in Run; the handlers in the other parts of this class use them too.
        private IWebApiComms _comms;
        private IRepoService<SQLiteAsyncConnection> _repoProvider;
        /// <summary>
        /// Handlers register with this provider and also hand it the follow-up actions they create,
        /// through SyncData.
        /// </summary>
        private ISyncDataProvider<SyncAction> _sync;
        private ICredentialService _creds;

        public object Parameter { get; set; }

        public object Result { get; private set; }

        /// <summary>
        /// Only resolves services and registers handlers; no data moves until the provider invokes
        /// a handler. Registration must happen before any sync that needs these types, since each
        /// handler reads the fields assigned here.
        /// </summary>
        public async Task Run(bool backgroundInit = false)
        {
            _comms = FreshIOC.Container.Resolve<IWebApiComms>();
            _repoProvider = FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();
            _sync = FreshIOC.Container.Resolve<ISyncDataProvider<SyncAction>>();
            _creds = FreshIOC.Container.Resolve<ICredentialService>();
            // A resolve failure below is swallowed, leaving this null instead of ending Run.
            ISelectedUser _selectedUser = null;
            // Captured by the PractitionerUpdate handler, which needs it to be the concrete
            // ShellMasterDetailContainer.
            IShellMasterDetailContainer _shell = FreshIOC.Container.Resolve<IShellMasterDetailContainer>();
            try
            {
                _selectedUser = FreshIOC.Container.Resolve<ISelectedUser>();
            }
            catch
            {

            }




            // Replaces the local LookupValue table with the server's list for the user's apps, and
            // records a parent link row for each value that has a parent.
            _sync.RegisterCustomSyncDownloadVisitor("LookupValue", async o =>
            {
                var config = await _comms.GetAsync<List<LookupValue >> ($"api/LookupValue/userApps", "");
                // The table is emptied only after a successful call, so a failed call leaves the
                // existing values in place.
                if (config.Success)
                {
                    await _repoProvider.Database.DeleteAllAsync<LookupValue>();
                }
                // A null payload ends the handler with the call's own Success flag. After a
                // successful but empty response, the table therefore stays emptied and the action
                // still counts as done.
                if (config.Data == null)
                {
                    return new SyncActionWithData { Success = config.Success };
                }
                foreach (LookupValue val in config.Data)
                {
                    // A null ParentId and an empty Guid are both treated as having no parent.
                    if (val.ParentId.HasValue && val.ParentId != Guid.Empty)
                    {
                        // The link pairs the value's LookupId with its parent's id and gets a
                        // freshly generated Id of its own.
                        QuestionnaireLookupValueParents questionnaireLookupValueParent = new QuestionnaireLookupValueParents()
                        {
                            Id = Guid.NewGuid(),
                            QuestionnaireLookupValueId = val.LookupId,
                            QuestionnaireLookupValueParentId = val.ParentId.Value,
                        };
                        await _repoProvider.InsertOrUpdate(questionnaireLookupValueParent);
                    }
                }
                // The recursive flag writes each value's child relations along with it, replacing
                // rows that share a primary key.
                await _repoProvider.Database.InsertOrReplaceAllWithChildrenAsync(config.Data, true);
                return new SyncActionWithData { Success = true };
            });

            
            

            // Fans the practitioner's scheduled consultations out into per-patient and
            // per-consultation actions. For example, entries (P1 with 3 ids, P2 with none) queue
            // P1, C, C, C, P2: five actions in that order.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.ScheduledConsultations, async o =>
            {
                // Each returned entry queues one Patient action for its patient, then one
                // FullConsultation action per consultation id in that entry.
                var latestDateModifiedServer = await _comms.GetAsync<System.Collections.Generic.List<SpPatientHomePageModel.JsonScheduledConsultations>>("api/practitioner/scheduledConsultations", "");
                System.Collections.Generic.List<System.Guid> consultationsToDownload = new System.Collections.Generic.List<Guid>();
                System.Collections.Generic.List<SyncAction> syncActions = new System.Collections.Generic.List<SyncAction>();
                if (latestDateModifiedServer.Success)
                {
                    // A successful null payload queues nothing and still reports success.
                    if (latestDateModifiedServer.Data == null) return new SyncActionWithData { Success = true };
                    if (latestDateModifiedServer.Data != null)
                    {
                        foreach(var pat in latestDateModifiedServer.Data)
                        {
                            SyncAction patientSync = new SyncAction()
                            {
                                FromBroker = true,
                                CustomSyncType = Constants.Constants.CustomSyncActions.Patient,
                                AffectedId = pat.PatientId,
                                FriendlyName = "Scheduled Consultations"
                            };
                            // Each action is stored locally before SyncData sees it, so the queued
                            // work exists in the database as well as in the list.
                            await _repoProvider.Insert(patientSync);
                            syncActions.Add(patientSync);
                            foreach (var cons in pat.ConsultationIds)
                            {
                                SyncAction consSync = new SyncAction()
                                {
                                    FromBroker = true,
                                    CustomSyncType = Constants.Constants.CustomSyncActions.FullConsultation,
                                    AffectedId = cons,
                                    FriendlyName = "Scheduled Consultations"
                                };
                                await _repoProvider.Insert(consSync);
                                syncActions.Add(consSync);
                            }
                        }
                    }

                }
                else
                {
                    // A failed call queues nothing and fails this action.
                    return new SyncActionWithData { Success = false };
                }
                // All actions go to SyncData in one call, after the whole response has been
                // walked.
                await _sync.SyncData(syncActions);
                return new SyncActionWithData { Success = true };
                
            });

            
            
            // Queues a Patient action for AffectedId and one FullConsultation action per
            // consultation the server lists for that patient in the selected project.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.PatientWithConsultations, async o =>
            {
                #region post user registered
                // Once InitialSync.UserRegistered is set, this type succeeds at once without
                // calling the server or queuing anything.
                if (InitialSync.UserRegistered)
                {
                    return new SyncActionWithData { Success = true };
                }
                #endregion
                // The selected project is sent as a "project" header, so the consultation list is
                // scoped to that project.
                var latestDateModifiedServer = await _comms.GetAsync<SpPatientHomePageModel.JsonPatientLastModified>(
                    $"api/patient/lastModifiedWithConsultations/{o.AffectedId}", "", false, false,
                    new System.Collections.Generic.Dictionary<string, string> {{"project", App.SelectedProjectId.ToString()}});
                System.Collections.Generic.List<System.Guid> consultationsToDownload = new System.Collections.Generic.List<Guid>();
                if (latestDateModifiedServer.Success)
                {
                    // A successful null payload queues nothing at all, not even the Patient action
                    // below.
                    if (latestDateModifiedServer.Data == null) return new SyncActionWithData { Success = true };
                    // A null Consultations list still queues the Patient action, just no
                    // consultation actions.
                    if (latestDateModifiedServer.Data.Consultations != null)
                    {
                        foreach(var onlineCons in latestDateModifiedServer.Data.Consultations)
                        {
                            consultationsToDownload.Add(onlineCons.Id);
                        }
                    }
                    
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
                System.Collections.Generic.List<SyncAction> syncActions = new System.Collections.Generic.List<SyncAction>();
                // The Patient action is always queued ahead of the consultation actions. For
                // example, two listed consultations give three actions: Patient, then two
                // FullConsultation. Only the Patient action carries a FriendlyName.
                SyncAction patientSync = new SyncAction()
                {
                    FromBroker = true,
                    CustomSyncType = Constants.Constants.CustomSyncActions.Patient,
                    AffectedId = o.AffectedId,
                    FriendlyName = "History"
                };
                await _repoProvider.Insert(patientSync);
                syncActions.Add(patientSync);
                foreach( var consToDown in consultationsToDownload)
                {
                    SyncAction consSync = new SyncAction()
                    {
                        FromBroker = true,
                        CustomSyncType = Constants.Constants.CustomSyncActions.FullConsultation,
                        AffectedId = consToDown
                    };
                    await _repoProvider.Insert(consSync);
                    syncActions.Add(consSync);
                }
                // Success below reflects only that the follow-up actions were handed over, not
                // their outcome.
                await _sync.SyncData(syncActions);
                return new SyncActionWithData { Success = true };
            });

            // Refreshes a lookup value that already exists locally, matched on LookupValueId. A
            // value not found locally is treated as nothing to do and succeeds.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.NewLookupValueCreated, async o => {
                var lookupVal = await _repoProvider.Database.Table<LookupValue>().FirstOrDefaultAsync(
                    d => d.LookupValueId == o.AffectedId);
                if (lookupVal != null)
                {
                    // Loads the stored row's child relations onto lookupVal; a null result fails
                    // the action.
                    var expand = await Task.Run(() => _repoProvider.Database.GetChildrenAsync<LookupValue>(lookupVal));
                    if (expand != null)
                    {
                        // Looks for any stored row in the same lookup (same LookupId) that has C
                        // set. Only when one exists is a fresh copy fetched from the server.
                        var hasNoBeenDone = await _repoProvider.Database.Table<LookupValue>().FirstOrDefaultAsync(d => d.LookupId == lookupVal.LookupId && d.C == true);
                        if (hasNoBeenDone != null && hasNoBeenDone.C == true)
                        {
                            var config = await _comms.GetAsync<LookupValue>($"api/LookupValue/{o.AffectedId}", "");
                            if (config.Success)
                            {
                                // D, F and U are copied from that matched local row onto the
                                // server copy before it replaces the stored one, so those three
                                // keep their local values.
                                config.Data.D = hasNoBeenDone.D;
                                config.Data.F = hasNoBeenDone.F;
                                config.Data.U = hasNoBeenDone.U;
                                await _repoProvider.InsertOrReplaceWithChildren(config.Data, true);
                                return new SyncActionWithData { Success = true };
                            }
                            else
                            {
                                // A failed fetch fails the action and leaves the stored row
                                // untouched.
                                return new SyncActionWithData { Success = false };
                            }
                            
                        }
                        else
                        {
                            // Without such a row, no server call is made; the locally loaded value
                            // is written back with its children, and the handler falls through to
                            // success.
                            await _repoProvider.InsertOrReplaceWithChildren(lookupVal, true);
                        }
                    }
                    else
                    {
                        return new SyncActionWithData { Success = false };
                    }
                }
                
                return new SyncActionWithData { Success = true };

            });

            // Downloads one facility's details by AffectedId and stores them with their children;
            // a failed call fails the action and writes nothing.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.Facilities, async o => {
                var config = await _comms.GetAsync<FacilityDetail>($"api/facilities/details/{o.AffectedId}", "");
                if (config.Success)
                {
                    await _repoProvider.InsertOrReplaceWithChildren(config.Data, true);
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
                
                       
            });

            // Rebuilds all questionnaire lookup groups for the selected project. It gives each
            // group and value a new local Id, keeps the server's id in a separate field, and
            // regenerates the parent link table.
            _sync.RegisterCustomSyncDownloadVisitor("QuestionnaireLookupGroup", async o =>
            {
                var config = await _comms.GetAsync<System.Collections.Generic.List<QuestionnaireLookupGroup>>($"api/QuestionnaireCategory/lookups?perProject=true", "",
                    false, false, new System.Collections.Generic.Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
                if (config.Success)
                {
                    // Parent links are cleared together with the groups, because the loop below
                    // recreates them from each value's Parents.
                    await _repoProvider.Database.DeleteAllAsync<QuestionnaireLookupGroup>();
                    await _repoProvider.Database.DeleteAllAsync<QuestionnaireLookupValueParents>();
                }
                // As with LookupValue, a null payload returns the call's own Success after any
                // clearing has happened.
                if (config.Data == null)
                {
                    return new SyncActionWithData { Success = config.Success };
                }
                foreach(QuestionnaireLookupGroup cons in config.Data)
                {
                    cons.ServerCreated = true;
                    // The server Id is kept in QuestionnaireLookupGroupId, and a fresh Guid
                    // becomes the local primary key.
                    cons.QuestionnaireLookupGroupId = new Guid(cons.Id.ToString());
                    cons.Id = Guid.NewGuid();
                    // Each value with ConsultationTypeIds becomes one copy per distinct id, with
                    // that id set as ConsultationTypeId. For example, ids [A, B, A] give two
                    // copies, for A and B.
                    List<QuestionnaireLookupValue> consultationTypeIdValues = cons.QuestionnaireLookupValues.Where(d => d.ConsultationTypeIds != null).SelectMany(val => val.ConsultationTypeIds.Distinct(), (val, ct) => new QuestionnaireLookupValue {
                        ChangedBy = val.ChangedBy,
                        ConsultationTypeId = ct,
                        Datestamp = val.Datestamp,
                        Id = val.Id,
                        Name = val.Name,
                        ParentId = val.ParentId,
                        ProjectId = val.ProjectId,
                        QuestionnaireLookupGroupId = val.QuestionnaireLookupGroupId,
                        QuestionnaireLookupValueId = val.QuestionnaireLookupValueId,
                        Parents = val.Parents,
                        Sequence = val.Sequence,
                        ServerCreated = val.ServerCreated,
                        Status = val.Status,
                        QuestionnaireLookupValueParentValues = val.QuestionnaireLookupValueParentValues
                    }).ToList();
                    // When any copies were made, the list becomes the values with a null
                    // ConsultationTypeIds followed by the copies, and the originals that had a
                    // list are dropped. A value whose list is empty but not null yields no copy,
                    // so it survives only when no value in the group produced one.
                    if(consultationTypeIdValues.Count > 0)
                    {
                        cons.QuestionnaireLookupValues = cons.QuestionnaireLookupValues.Where(e => e.ConsultationTypeIds == null).ToList();
                        cons.QuestionnaireLookupValues.AddRange(consultationTypeIdValues);
                    }
                    foreach (QuestionnaireLookupValue val in cons.QuestionnaireLookupValues)
                    {
                        // Copies share their source's Id, so they all get the same
                        // QuestionnaireLookupValueId here but distinct new local Ids. That is what
                        // lets each copy be stored as its own row.
                        val.QuestionnaireLookupValueId = new Guid(val.Id.ToString());
                        val.Id = Guid.NewGuid();
                        if (val.Parents != null && val.Parents.Count > 0)
                        {
                            // Links are keyed by the server value id, not the new local Id.
                            // Expanded copies carry the same Parents, so their links are inserted
                            // once per copy.
                            await _repoProvider.InsertOrUpdateRange(val.Parents.Select(z => new QuestionnaireLookupValueParents()
                            {
                                Id = Guid.NewGuid(),
                                QuestionnaireLookupValueId = val.QuestionnaireLookupValueId,
                                QuestionnaireLookupValueParentId = z
                            }).ToList());
                        }
                        // Values are re-pointed at the group's new local Id so they join the
                        // stored group rather than the server's id.
                        val.QuestionnaireLookupGroupId = cons.Id;
                        val.ProjectId = cons.ProjectId;
                    }
                    // The group is written recursively first, then the values are written
                    // explicitly with their rewritten ids.
                    await _repoProvider.Database.InsertOrReplaceWithChildrenAsync(cons, true);
                    await _repoProvider.InsertOrUpdateRange(cons.QuestionnaireLookupValues);
                }
                return new SyncActionWithData { Success = true };

            });


            // Downloads one consultation type and stores its questionnaire category, the
            // category's lookup values and its element settings. The ids are rewritten in the same
            // way as in the QuestionnaireLookupGroup handler.
            _sync.RegisterCustomSyncDownloadVisitor("ConsultationType", async o => {
                var config = await _comms.GetAsync<ConsultationType>($"api/ConsultationType/Id/{o.AffectedId}", "");
                if (config.Success)
                {
                    // The category's server Id moves into QuestionnaireLookupGroupId, and a fresh
                    // Guid becomes its local key. Values below are pointed at that local key.
                    config.Data.QuestionnaireCategory.QuestionnaireLookupGroupId = new Guid(config.Data.QuestionnaireCategory.Id.ToString());
                    config.Data.QuestionnaireCategory.Id = Guid.NewGuid();


                    if (config.Data.QuestionnaireCategory.QuestionnaireLookupGroupId != null) {
                        // Settings for one fixed element id are removed before the settings are
                        // stored.
                        config.Data.ElementSettings = config.Data.ElementSettings.Where(e => e.ElementId != new Guid("2c297a3e-fc2c-4843-9ed3-10d679a3004c")).ToList();
                        foreach (QuestionnaireLookupValue val in config.Data.QuestionnaireCategory.QuestionnaireLookupValues)
                        {
                            // Each value keeps its server id in QuestionnaireLookupValueId, gets a
                            // new local Id, and has its parent links written keyed by the server
                            // id.
                            val.QuestionnaireLookupValueId = new Guid(val.Id.ToString());
                            val.Id = Guid.NewGuid();
                            if (val.Parents != null && val.Parents.Count > 0)
                            {
                                await _repoProvider.InsertOrUpdateRange(val.Parents.Select(z => new QuestionnaireLookupValueParents()
                                {
                                    Id = Guid.NewGuid(),
                                    QuestionnaireLookupValueId = val.QuestionnaireLookupValueId,
                                    QuestionnaireLookupValueParentId = z
                                }).ToList());
                            }
                            val.QuestionnaireLookupGroupId = config.Data.QuestionnaireCategory.Id;
                        }
                        // Called without the recursive flag; the values and element settings are
                        // written separately on the following lines.
                        await _repoProvider.Database.InsertOrReplaceWithChildrenAsync(config.Data.QuestionnaireCategory);
                        await _repoProvider.InsertOrUpdateRange(config.Data.QuestionnaireCategory.QuestionnaireLookupValues);
                        await _repoProvider.InsertOrUpdateRange(config.Data.ElementSettings);
                    }
                    
                }
                // On failure nothing is written and the call's Success flag is returned as it is.
                return new SyncActionWithData { Success = config.Success };
            });

            // InitialSync's api/config action (DoWork in SetupCustomDownloadSyncActions.UserConfig).
            _sync.RegisterCustomSyncDownloadVisitor("UserConfig", o => DoWork());

            // Stores the config entries for the section named by AdditionalData["Section"], which
            // is URL-escaped into the path. A missing key or a non-string value throws here
            // instead of producing a failed result.
            _sync.RegisterCustomSyncDownloadVisitor("Config", async o => {
                var config = await _comms.GetAsync<List<TorretecConfig>>($"api/config/ipad/{System.Uri.EscapeDataString((string)o.AdditionalData["Section"])}", "");
                if (config.Success)
                {
                    // Entries are inserted or updated in place; entries stored earlier but absent
                    // from this response are left as they are.
                    await _repoProvider.InsertOrUpdateRange(config.Data);
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }


            });


            // Downloads a user profile, stores it, and passes it to the shell's SetUser.
            _sync.RegisterCustomSyncDownloadVisitor("PractitionerUpdate", async o =>
            {
                var config = await _comms.GetAsync<Torretec.Common.Models.User>($"api/userprofile/{o.AffectedId}", "");
                if (config.Success)
                {

                    await _repoProvider.Insert(config.Data);
                    

                    // The cast requires the resolved shell to be the concrete
                    // ShellMasterDetailContainer; any other implementation throws
                    // InvalidCastException.
                    await ((DorveLor.Core.Navigation.Containers.ShellMasterDetailContainer)_shell).SetUser(config.Data);
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
            });


            // Success here is decided by whether a person came back, not by the call's Success
            // flag.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.SPPerson, async o =>
            {
                var config = await _comms.GetAsync<Person>($"api/person/{o.AffectedId}", "");
                if (config.Data != null)
                {
                    await _repoProvider.InsertOrUpdate(config.Data);
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
            });

            // Accepted and marked successful without doing any work.
            _sync.RegisterCustomSyncDownloadVisitor("OpenUrl", async o => { return new SyncActionWithData { Success = true }; });
            // Reads a locally stored booking and queues one ScheduledBookingInitial action
            // carrying the booking's start date, end date and duration.
            _sync.RegisterCustomSyncDownloadVisitor("ScheduledBooking", async o => {
                ScheduledBooking booking = await _repoProvider.Database.FindAsync<ScheduledBooking>(o.AffectedId);
                int totalDays = (int)System.Math.Ceiling((booking.DateEnd.Value - booking.DateStart.Value).TotalDays) + 1;
                System.Collections.Generic.List<SyncAction> syncActions = new System.Collections.Generic.List<SyncAction>();
                    // Boxing a DateTime? that has a value stores a plain DateTime. That is what
                    // lets the ScheduledBookingInitial handler unbox FromDate and ToDate with a
                    // (DateTime) cast.
                    SyncAction timeSlotSync = new SyncAction()
                    {
                        FromBroker = true,
                        CustomSyncType = Constants.Constants.CustomSyncActions.ScheduledBookingInitial,
                        AffectedId = o.AffectedId,
                        AdditionalData = new System.Collections.Generic.Dictionary<string, object>()
                        {
                            { "FromDate", booking.DateStart },
                            { "ToDate", booking.DateEnd },
                            { "Duration", booking.Duration },
                                       
                        },
                        FriendlyName = $"Availability"
                    };
                    await _repoProvider.Insert(timeSlotSync);
                    syncActions.Add(timeSlotSync);
                await _sync.SyncData(syncActions);
                return new SyncActionWithData { Success = true };
            });
            // Downloads the available time slots of a booking for the date range and duration
            // carried in AdditionalData, and stores each one locally.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.ScheduledBookingInitial, async o => {
                System.DateTime FromDate = (System.DateTime)o.AdditionalData["FromDate"]; 
                    System.DateTime ToDate = (System.DateTime)o.AdditionalData["ToDate"]; 
                int Duration = (int)o.AdditionalData["Duration"]; 
                // Dates are formatted as yyyy-MM-dd, so any time of day is dropped and both ends
                // are sent as whole days.
                var BookingTimeSlots = await _comms.GetAsync<System.Collections.Generic.List<DorveLor.Core.PageModels.Appointment.BookingTimeSlot>>($"api/scheduled-bookings/available-time-slots/{o.AffectedId}/?fromDate={FromDate.ToString("yyyy-MM-dd")}&toDate={ToDate.ToString("yyyy-MM-dd")}&duration={Duration}", "", false, false);
                    if (BookingTimeSlots.Success && BookingTimeSlots.Data != null) { 
	                    foreach (var timeSlot in BookingTimeSlots.Data) { 
		                    // Slots saved by this download are flagged IsOfflineDownloaded.
		                    timeSlot.IsOfflineDownloaded = true;
                        await _repoProvider.Insert(timeSlot);
	                    } 
                    }
                else
                {
                    // This branch covers a failed call and a successful call with a null payload.
                    // Either way the action succeeds only when the status is NoContent, which
                    // treats "no slots" as done.
                    return new SyncActionWithData { Success = BookingTimeSlots.StatusCode == System.Net.HttpStatusCode.NoContent };
                }
                return new SyncActionWithData { Success = true };
                
            });
            
            // Here AffectedId is a consultation id. The handler stores that consultation's booking
            // time slots, then follows consultation to slot to booking, and queues a
            // ScheduledBookingInitial action for the booking.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.ScheduledBookingDetails, async o => {
                
                var updatedExistingTimeSlot = await _comms.GetAsync<System.Collections.Generic.List<DorveLor.Core.PageModels.Appointment.BookingTimeSlot>>($"api/scheduled-bookings/booking-time-slots/consultation/{o.AffectedId}", "", false, false);
                if (updatedExistingTimeSlot.Success && updatedExistingTimeSlot.Data != null)
                {
                    foreach (var timeSlot in updatedExistingTimeSlot.Data)
                    {
                        timeSlot.IsOfflineDownloaded = true;
                        // Slots are stored before the lookups below, so the slot the consultation
                        // points to can come from this very download.
                        await _repoProvider.Insert(timeSlot);
                    }
                }
                else
                {
                    return new SyncActionWithData { Success = updatedExistingTimeSlot.StatusCode == System.Net.HttpStatusCode.NoContent };
                }
                // Each of the three lookups relies on the previous row being stored locally:
                // Consultation, then its BookingTimeSlot, then that slot's ScheduledBooking.
                Consultation cons = await _repoProvider.Database.FindAsync<Consultation>(o.AffectedId);
                DorveLor.Core.PageModels.Appointment.BookingTimeSlot foundSlot = await _repoProvider.Database.FindAsync<DorveLor.Core.PageModels.Appointment.BookingTimeSlot>(cons.BookingTimeSlotId);
                ScheduledBooking booking = await _repoProvider.Database.FindAsync<ScheduledBooking>(foundSlot.ScheduledBookingId);
                int totalDays = (int)System.Math.Ceiling((booking.DateEnd.Value - booking.DateStart.Value).TotalDays) + 1;
                System.Collections.Generic.List<SyncAction> syncActions = new System.Collections.Generic.List<SyncAction>();
                    SyncAction timeSlotSync = new SyncAction()
                    {
                        FromBroker = true,
                        CustomSyncType = Constants.Constants.CustomSyncActions.ScheduledBookingInitial,
                        AffectedId = booking.Id,
                        AdditionalData = new System.Collections.Generic.Dictionary<string, object>()
                        {
                            { "FromDate", booking.DateStart },
                            { "ToDate", booking.DateEnd },
                            { "Duration", booking.Duration },

                        },
                        FriendlyName = $"Availability"
                    };
                    await _repoProvider.Insert(timeSlotSync);
                    syncActions.Add(timeSlotSync);
                await _sync.SyncData(syncActions);
                return new SyncActionWithData { Success = true };
                
            });
            
            
            // Queues one FullConsultation action for each consultation id the server returns for
            // the selected project.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.LastModifiedConsultations, async o =>
            {
                var latestDateModifiedServer = await _comms.GetAsync<System.Collections.Generic.List<System.Guid>>(
                    $"api/practitioner/consultations/customHeader", "", false, false,
                    new System.Collections.Generic.Dictionary<string, string> {{"project", App.SelectedProjectId.ToString()}});
                System.Collections.Generic.List<System.Guid> consultationsToDownload = new System.Collections.Generic.List<Guid>();
                if (latestDateModifiedServer.Success)
                {
                    // A successful null payload queues nothing. A successful empty list also
                    // reaches SyncData, with an empty list.
                    if (latestDateModifiedServer.Data == null) return new SyncActionWithData { Success = true };
                    if (latestDateModifiedServer.Data != null)
                    {
                        foreach (var onlineCons in latestDateModifiedServer.Data)
                        {
                            consultationsToDownload.Add(onlineCons);
                        }
                    }

                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
                System.Collections.Generic.List<SyncAction> syncActions = new System.Collections.Generic.List<SyncAction>();
                foreach (var consToDown in consultationsToDownload)
                {
                    SyncAction consSync = new SyncAction()
                    {
                        FromBroker = true,
                        CustomSyncType = Constants.Constants.CustomSyncActions.FullConsultation,
                        AffectedId = consToDown,
                        FriendlyName = "Consultations"
                    };
                    await _repoProvider.Insert(consSync);
                    syncActions.Add(consSync);
                }
                await _sync.SyncData(syncActions);
                return new SyncActionWithData { Success = true };

            });

            
            // Downloads one patient by AffectedId and stores it with its children.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.Patient, async o =>
            {
                var config = await _comms.GetAsync<Patient>($"api/patient/{o.AffectedId}", "");
                if (config.Success)
                {
                    await _repoProvider.InsertOrReplaceWithChildren(config.Data, true);
                    // Its addresses, contact details and next of kin are read-only relations, so
                    // each downloaded row is stored on its own; they are then reloaded from the
                    // local database onto the same object.
                    await _repoProvider.InsertOrUpdateRange(config.Data.Addresses);
                    await _repoProvider.InsertOrUpdateRange(config.Data.ContactDetails);
                    await _repoProvider.InsertOrUpdateRange(config.Data.NextOfKins);
                    config.Data.Addresses = await _repoProvider.Database.GetAllWithChildrenAsync<Address>(d => d.PersonId == config.Data.Id);
                    config.Data.ContactDetails = await _repoProvider.Database.GetAllWithChildrenAsync<ContactDetail>(d => d.PersonId == config.Data.Id);
                    config.Data.NextOfKins = await _repoProvider.Database.GetAllWithChildrenAsync<NextOfKin>(d => d.PatientId == config.Data.Id);
                    return new SyncActionWithData { Success = true };
                }
                else
                    return new SyncActionWithData { Success = false };

            });
            // Delegates the whole download to SpPatientHomePageModel.DownloadConsultation, and
            // reports success whenever that returns without throwing. A null AffectedId throws
            // InvalidOperationException at .Value.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.FullConsultation, async o =>
            {
                await SpPatientHomePageModel.DownloadConsultation(o.AffectedId.Value);
                return new SyncActionWithData { Success = true };

            });

            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.AllPatientConsultations, async o =>
            {
                // A page model is resolved from the container for each action, and only its
                // PopulateCase work is used.
                SpPatientHomePageModel spPatientHomePageModel = FreshIOC.Container.Resolve<SpPatientHomePageModel>();
                await spPatientHomePageModel.PopulateCase(o.AffectedId.Value);
                
                return new SyncActionWithData { Success = true };

            });
            
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.AllPatientConsultationsPatientsApp, async o =>
            {
                // Same pattern as above, using the patient dashboard page model and
                // PopulateCasesToDo.
                SpPatientDashboardPageModel spPatientDashboardPageModel = FreshIOC.Container.Resolve<SpPatientDashboardPageModel>();
                await spPatientDashboardPageModel.PopulateCasesToDo(o.AffectedId.Value);
                
                return new SyncActionWithData { Success = true };

            });


            // Downloads availability records, either for AffectedId or for the current user when
            // it has no value, and stores each one with its children.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.LatestUserAvailabilityHistory, async o =>
            {
                string url = "api/users/availability";
                if (o.AffectedId.HasValue)
                {
                    url = $"api/users/{o.AffectedId}/availability";
                }
                var config = await _comms.GetAsync<List<DorveLor.Core.PageModels.Appointment.UserAvailability>>($"{url}", "");
                if (config.Success)
                {
                    
                    // DeletePreviousData runs inside the loop, once per record and before each
                    // write. An empty list deletes nothing.
                    foreach (var availability in config.Data)
                    {
                        await DeletePreviousData(o.AffectedId, _repoProvider);
                        await _repoProvider.InsertOrReplaceWithChildren(availability, true);
                    }
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
            });

            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.PrimaryFamilyMemberCardLoaded, async o =>
            {
                // Resolves FamilyMemberInfo from the container and looks up family members by
                // parent id. Success is reported whenever that returns.
                FamilyMemberInfo familyMemberInfo = FreshIOC.Container.Resolve<FamilyMemberInfo>();
                await familyMemberInfo.FindFamilyMemberByParent(o.AffectedId.Value);
                return new SyncActionWithData { Success = true };
            });
            
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.FamilyMembers, async o =>
            {
                // Same pattern as the previous handler, calling FindFamilyMemberInfo with
                // AffectedId.
                FamilyMemberInfo familyMemberInfo = FreshIOC.Container.Resolve<FamilyMemberInfo>();
                await familyMemberInfo.FindFamilyMemberInfo(o.AffectedId.Value);
                return new SyncActionWithData { Success = true };
            });

            // Accepted and marked successful without doing any work.
            _sync.RegisterCustomSyncDownloadVisitor("PractitionersAvailable", async o =>
            {
                return new SyncActionWithData { Success = true };
            });

            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.ProjectSettings, async o =>
            {
                // The user's project settings answers (ProjectSpecificSettings.LoadSettings) come first.
                if (!(await ProjectSettingsDownload(o)).Success)
                    return new SyncActionWithData { Success = false };
                // Both ids are built by parsing a string form. App.SelectedProjectId and
                // V2MobilePages.ReferralSubMenu must each render as a Guid string, or
                // FormatException is thrown.
                Guid SelectedProjectId = new Guid(App.SelectedProjectId.ToString());
                Guid elementId = new Guid(V2MobilePages.ReferralSubMenu.ToString());
                // Fetches the internal settings of the referral sub-menu element for the selected
                // project.
                var result = await _comms.GetAsync<List<ProjectSetting>>($"api/project/{SelectedProjectId}/settings/{elementId}/internal");
                if (result.Success)
                {
                    foreach (var sett in result.Data)
                    {
                        // D is set to true on every setting before it replaces any stored row with
                        // the same key.
                        sett.D = true;
                        await _repoProvider.InsertOrReplace(sett);
                    }
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
                return new SyncActionWithData { Success = true };
            });
            
            // Turns the server's item count for category "What" into page actions, each carrying a
            // 0-based Page and What. If BatchSize were 100, a count of 250 gives (250+99)/100 = 3
            // pages, numbered 0 to 2 and named Page 1 to 3. A count of 0 queues none.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.MedicineCategoryBatchingCount, async o =>
            {
                string what = o.AdditionalData["What"].ToString();
                var config = await _comms.GetAsync<int>($"api/Medicines/batchCount/{o.AdditionalData["What"].ToString()}", "");

                if (config.Success)
                {
                    int pages = (config.Data + (BackgroundDocSync.BatchSize - 1)) / BackgroundDocSync.BatchSize;
                    System.Collections.Generic.List<SyncAction> syncActions = new System.Collections.Generic.List<SyncAction>();
                    for (int counter = 0; counter < pages; counter++)
                    {
                        SyncAction batch = new SyncAction()
                        {
                            FriendlyName = $"{o.AdditionalData["What"].ToString()} Page {counter + 1}",
                            FromBroker = true,
                            CustomSyncType = Constants.Constants.CustomSyncActions.MedicineCategoryBatch,
                            AdditionalData = new System.Collections.Generic.Dictionary<string, object>()
                            { { "Page", counter }, { "What", o.AdditionalData["What"].ToString() } }
                        };
                        // Each page action is stored before SyncData runs, like the other fan-out
                        // handlers.
                        await _repoProvider.Insert(batch);
                        syncActions.Add(batch);
                    }

                    await _sync.SyncData(syncActions);
                    
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
            });

            // Downloads one page of category description strings for "What" and inserts those not
            // already stored.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.MedicineCategoryBatch, async o =>
            {
                int page = (int) o.AdditionalData["Page"];
                string what = o.AdditionalData["What"].ToString();
                var config = await _comms.GetAsync<List<string>>($"api/Medicines/batchValues/{what}/page/{page}/size/{BackgroundDocSync.BatchSize}", "");

                if (config.Success)
                {
                    // Every MedicineCategory row is read once before the loop, so rows inserted in
                    // this loop are not checked against. A string repeated within the page is
                    // inserted each time.
                    var existingInDB = await _repoProvider.Database.Table<MedicineCategory>().ToListAsync();

                    if (existingInDB.Count > 0) 
                    {
                        foreach (string s in config.Data)
                        {
                            // A string counts as existing only when both its description and its
                            // category id match a stored row.
                            if (!existingInDB.Exists(d => d.MedicineCategoryDescription == s && d.MedicineCategoryId == o.AdditionalData["What"].ToString()))
                            {
                                // Datestamp is taken from DateTime.Now, which is local time.
                                await _repoProvider.Insert(new MedicineCategory()
                                {
                                    Datestamp = System.DateTime.Now,
                                    MedicineCategoryId = what,
                                    MedicineCategoryDescription = s
                                }, true);
                            }
                        }
                    }
                    else 
                    {
                        foreach (string s in config.Data)
                        {
                            await _repoProvider.Insert(new MedicineCategory()
                            {
                                Datestamp = System.DateTime.Now,
                                MedicineCategoryId = what,
                                MedicineCategoryDescription = s
                            }, true);
                        }
                    }
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
            });
            
            
            // Queues medicine page actions like the category count handler above, but caps the
            // count at MAXMEDICINES first. For example, a server count of 1200 becomes 500; if
            // BatchSize were 100, that gives five pages.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.MedicineBatchingCount, async o =>
            {
                var config = await _comms.GetAsync<int>($"api/Medicines/batchCount", "");
                const int MAXMEDICINES = 500;
                if (config.Success)
                {
                    if (config.Data > MAXMEDICINES)
                    {
                        config.Data = MAXMEDICINES;
                    }
                    int pages = (config.Data + (BackgroundDocSync.BatchSize - 1)) / BackgroundDocSync.BatchSize;
                    System.Collections.Generic.List<SyncAction> syncActions = new System.Collections.Generic.List<SyncAction>();
                    for (int counter = 0; counter < pages; counter++)
                    {
                        SyncAction batch = new SyncAction()
                        {
                            FriendlyName = $"Medicine Page {counter + 1}",
                            FromBroker = true,
                            CustomSyncType = Constants.Constants.CustomSyncActions.MedicineBatch,
                            AdditionalData = new System.Collections.Generic.Dictionary<string, object>()
                            { { "Page", counter } }
                        };
                        await _repoProvider.Insert(batch);
                        syncActions.Add(batch);
                    }

                    await _sync.SyncData(syncActions);
                    
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
            });

            // Downloads one page of medicines and inserts those whose MedicineId is not already
            // stored. Nothing is inserted once the local table holds MAXMEDICINES or more rows,
            // yet the action still succeeds.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.MedicineBatch, async o =>
            {
                int page = (int) o.AdditionalData["Page"];
                const int MAXMEDICINES = 500;
                var config = await _comms.GetAsync<List<Medicine>>($"api/Medicines/batchList/page/{page}/size/{BackgroundDocSync.BatchSize}", "");

                if (config.Success)
                {
                    
                    var existingInDB = await _repoProvider.Database.Table<Medicine>().ToListAsync();
                    // The count is checked once, before the page is written, so a page can carry
                    // the table past the cap. For example, 480 stored plus 100 new rows gives 580.
                    if (existingInDB.Count < MAXMEDICINES)
                    {
                        if (existingInDB.Count > 0) 
                        {
                            foreach (Medicine s in config.Data)
                            {
                                // The check is against the snapshot read above, so duplicates
                                // inside the same page are not caught.
                                if (!existingInDB.Exists(d => d.MedicineId == s.MedicineId))
                                {
                                    await _repoProvider.Insert(s, true);
                                }
                            }
                        }
                        else 
                        {
                            foreach (Medicine s in config.Data)
                            {
                                await _repoProvider.Insert(s, true);
                            }
                        }
                    }
                    
                    
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
            });

            // Replaces the documents of one project setting with the server's list.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.ProjectSettingDocuments, async o =>
            {
                
                string projectSettingId = o.AffectedId.ToString();
                var config = await _comms.GetAsync<List<ProjectSettingDocument>>($"api/Project/Settings/Documents/{projectSettingId}", "");

                if (config.Success)
                {
                    // DeleteAsync with a key deletes the ProjectSettingDocument whose primary key
                    // equals the project setting id. It does not delete rows that merely reference
                    // that setting.
                    await _repoProvider.Database.DeleteAsync<ProjectSettingDocument>(
                        new Guid(projectSettingId));
                    foreach (ProjectSettingDocument s in config.Data)
                    {
                        await _repoProvider.Insert(s, true);
                    }
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }
            });

            

            
            // A successful call with no banner returns success without writing anything.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.PatientBanner, async o =>
            {
                var config = await _comms.GetAsync<DorveLor.Core.Models.BannerInfo>($"api/Patient/BannerInfo/{o.AffectedId}", "");
                if (config.Success)
                {
                    if (config.Data != null)
                    {
                        await _repoProvider.InsertOrReplace(config.Data, true);
                        return new SyncActionWithData { Success = true };
                    }
                    else
                    {
                        return new SyncActionWithData { Success = true };
                    }
                }
                else
                {
                    return new SyncActionWithData { Success = false };
                }

            });
            
            
            // Stores the consultation batches for AffectedId; a NoContent response also counts as
            // success.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.GetConsultationBatches, async o =>
            {
                string url = "";
                if (o.AffectedId.HasValue)
                {
                    url = $"api/Consultation/Batch/{o.AffectedId}";
                }

                var result = await _comms.GetAsync<List<ConsultationBatch>>($"{url}", "");
                if (result.Success)
                {
                    
                    // The true flag is passed through to InsertOrUpdateRange, as with the other
                    // true arguments in this class.
                    await _repoProvider.InsertOrUpdateRange(result.Data, true);
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = result.StatusCode == System.Net.HttpStatusCode.NoContent };
                }
                
            });
            // Downloads one consultation batch type and stores it with its children; a NoContent
            // response counts as success.
            _sync.RegisterCustomSyncDownloadVisitor("ConsultationBatchType", async o =>
            {
                var config = await _comms.GetAsync<ConsultationBatchType>($"api/ConsultationBatch/Type/{o.AffectedId}", "");
                if (config.Success)
                {
                    await _repoProvider.InsertOrReplaceWithChildren(config.Data, true);
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = config.StatusCode == System.Net.HttpStatusCode.NoContent };
                }
                
                
                
            });

            // Downloads the batch of the consultation given by AffectedId and stores it with its
            // children; a NoContent response counts as success.
            _sync.RegisterCustomSyncDownloadVisitor(Constants.Constants.CustomSyncActions.GetConsultationBatch, async o =>
            {
                var config = await _comms.GetAsync<ConsultationBatch>($"api/Consultation/Batch/consultation/{o.AffectedId}", "");
                if (config.Success)
                {
                    await _repoProvider.InsertOrReplaceWithChildren(config.Data, true);
                    
                    return new SyncActionWithData { Success = true };
                }
                else
                {
                    return new SyncActionWithData { Success = config.StatusCode == System.Net.HttpStatusCode.NoContent };
                }
            });

        }
        


        
        /// <summary>
        /// Deletes the local Address and ContactDetail rows whose PersonId matches affectedId, and
        /// the NextOfKin rows whose PatientId matches it. Each query runs before its deletes, and
        /// rows go one at a time through the repository passed in as _repo rather than through the
        /// field.
        /// </summary>
        private async Task DeletePreviousData(Guid? affectedId, IRepoService<SQLiteAsyncConnection> _repo)
        {
            var addresses = await _repo.Database.Table<Address>().Where(o => o.PersonId == affectedId).ToListAsync();
            foreach(var address in addresses)
            {
                await _repo.Delete(address);
            }

            var contactDetails = await _repo.Database.Table<ContactDetail>().Where(o => o.PersonId == affectedId).ToListAsync();
            foreach(var contactDetail in contactDetails)
            {
                await _repo.Delete(contactDetail);
            }

            var nextOfKins = await _repo.Database.Table<NextOfKin>().Where(o => o.PatientId == affectedId).ToListAsync();
            foreach(var nextOfKin in nextOfKins)
            {
                await _repo.Delete(nextOfKin);
            }
        }
    }
}
