/*
 * Registers asynchronous download handlers on a local download-step builder, one per custom sync
 * action name from Constants.CustomSyncActions. Each handler receives the SyncAction being
 * processed and often treats its AffectedId as the id of the record to fetch. It calls the server
 * through _comms, writes the reply into the local database through _repoProvider, and returns a
 * SyncActionWithData whose Success reports the outcome. Several handlers share a pattern: a null
 * payload returns the server's Success unchanged, and records saved from the server get
 * ServerCreated set first. The consultation and scheduled-booking handlers also insert new
 * SyncAction rows to pull related records, and only the scheduled-booking handler passes them
 * straight to _sync.SyncData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreshTinyIoC;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap;
using DorveLor.Core.PageModels;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Torretec.Interfaces.Strategy;
using Repository.Models;

namespace DorveLor.Bootstrap
{
    public partial class SetupCustomDownloadSyncActions : IStrategy
    {
        /// <summary>
        /// Only registers the handlers; none of them runs here. Each name is the string value of a
        /// CustomSyncActions constant, which is also the CustomSyncType written on the SyncAction
        /// rows that some handlers below queue.
        /// </summary>
        public void Setup(IDownloadStepsLocal localStep)
        {
            localStep
                .MakeCustomDownloadWithPriority(
                    Constants.Constants.CustomSyncActions.PatientConsultations,
                    async (SyncAction o) =>
                    {
                        // Fetches the patient's consultations with their last-modified stamps,
                        // treating AffectedId as the patient id and passing the selected project
                        // in the extra dictionary argument.
                        IApiResponse<SpPatientHomePageModel.JsonPatientLastModified> latestDateModifiedServer = await _comms.GetAsync<SpPatientHomePageModel.JsonPatientLastModified>($"api/patient/lastModifiedWithConsultations/{o.AffectedId}", "",
                            false,
                            false,
                            new Dictionary<string, string>()
                            {
                                {"project", App.SelectedProjectId.ToString()}
                            });

                        // A failed call marks the action failed. A successful call with no payload
                        // leaves nothing to compare, so the action succeeds.
                        if (latestDateModifiedServer.Success)
                        {
                            if (latestDateModifiedServer.Data == null) return new SyncActionWithData() { Success = true };

                            List<Guid> consultationsToDownload = new List<Guid>();
                            // Only the Id and Datestamp of this patient's local consultations are
                            // kept. ToListAsync runs the query once, and the Select after it is
                            // lazy LINQ over that list, so each FirstOrDefault below walks the
                            // in-memory list instead of querying the database again.
                            var consultations = (await _repoProvider.Database.Table<Consultation>().Where(z => z.PatientId == o.AffectedId).ToListAsync())
                                .Select(z=> new {Id = z.Id, Datestamp = z.Datestamp});
                            //lets compare the local data to the server's data and see what is outdated in offline mode

                            if (latestDateModifiedServer.Data.Consultations != null)
                            {
                                foreach (Consultation onlineCons in latestDateModifiedServer.Data.Consultations)
                                {
                                    var offlineCons =
                                        consultations.FirstOrDefault(z => z.Id == onlineCons.Id);

                                    // A consultation needs downloading when it is missing locally
                                    // or its Datestamp differs in either direction. Example: the
                                    // server has A, B and C, and the local table has A with the
                                    // same stamp and B with an older one; B and C are queued and A
                                    // is skipped.
                                    if (offlineCons == null ||
                                        offlineCons.Datestamp != onlineCons.Datestamp)
                                        consultationsToDownload.Add(onlineCons.Id);
                                }

                                //queue the outdated consultations for download
                                if (consultationsToDownload.Count > 0)
                                {
                                    List<SyncAction> syncActions = new List<SyncAction>();

                                    foreach (var consToDown in
                                        consultationsToDownload)
                                    {
                                        // Each outdated id becomes a FromBroker FullConsultation
                                        // action. Here it is only inserted through the repository;
                                        // unlike the ScheduledBooking handler, this one does not
                                        // call _sync.SyncData.
                                        SyncAction consSync = new SyncAction
                                        {
                                            FromBroker = true,
                                            CustomSyncType = Constants.Constants.CustomSyncActions.FullConsultation,
                                            AffectedId = consToDown
                                        };

                                        await _repoProvider.Insert(consSync);

                                        syncActions.Add(consSync);
                                    }
                                }
                            }

                            // Reached both when nothing was outdated and when the server sent no
                            // consultation list, so both cases count as success.
                            return new SyncActionWithData() { Success = true };
                        }

                        return new SyncActionWithData() { Success = false };
                    });

            localStep
                .MakeCustomDownloadWithPriority(
                    name: Constants.Constants.CustomSyncActions.EditPatientProfile,
                    function: async o =>
                    {
                        // An empty id names no profile, so the action succeeds without a request.
                        if (o.AffectedId == Guid.Empty) return new SyncActionWithData() { Success = true };

                        // Interpolating the boolean yields the text True, so the query reads
                        // includeQuestionnaires=True.
                        IApiResponse<Person> profileData = await _comms.GetAsync<Person>(
                            $"api/person/{o.AffectedId}?includeQuestionnaires={true}");

                        // Without a payload, the result copies the server's Success: an empty but
                        // successful reply completes the action, and a failed one leaves it
                        // failed. The same check appears in the Practitioner, ScheduledBooking,
                        // ScheduledBookingsForUser, ConsultationType and Facilities handlers.
                        if (profileData.Data == null)
                        {
                            return new SyncActionWithData() { Success = profileData.Success };
                        }

                        profileData.Data.ServerCreated = true;

                        // When the server names a master party, its id is copied onto the local
                        // Patient whose id is AffectedId. If no such Patient exists, nothing is
                        // created and the step continues.
                        if (profileData.Data.MasterPartyId.HasValue)
                        {
                            //master party - we need to link this local patient record with a master parent id
                            var pat = await _repoProvider.Database.Table<Patient>().FirstOrDefaultAsync(z => z.Id == o.AffectedId);

                            if(pat != null)
                            {
                                pat.MasterPartyId = profileData.Data.MasterPartyId;

                                await _repoProvider.InsertOrUpdate(pat);
                            }
                        }

                        if (!string.IsNullOrEmpty(profileData.Data.Photo))
                        {
                            // Any data-URI prefix up to the first comma is removed. Base64 text
                            // has no comma, so a bare Base64 string is kept whole.
                            profileData.Data.Photo = profileData.Data.Photo.Substring(profileData.Data.Photo.IndexOf(',') + 1);
                            // Convert.FromBase64String throws FormatException on text that is not
                            // valid Base64 after the prefix is cut. This block does not catch it,
                            // so such an exception leaves the handler before the person is saved.
                            var imageBytes = Convert.FromBase64String(profileData.Data.Photo);
                            IFileProvider fileProvider = FreshTinyIoCContainer.Current.Resolve<IFileProvider>();
                            // The image is written under a name made of the signed-in user's id
                            // and a new Guid, so each download creates a new file. The string
                            // returned by SaveFileToAppFolder becomes ProfilePicSrc, and the file
                            // provider is resolved from the container on each use.
                            var fileString =
                                await fileProvider.SaveFileToAppFolder(imageBytes, $"{_creds.UserId}_{Guid.NewGuid()}");
                            profileData.Data.ProfilePicSrc = fileString;
                        }

                        // Saving after the photo step keeps the new ProfilePicSrc in the stored
                        // person.
                        await _repoProvider.InsertOrUpdate(profileData.Data);

                        #region - Contact Details

                        // Contact details are fetched only when the profile is the signed-in
                        // user's own. Each one is marked ServerCreated and saved on its own.
                        if (o.AffectedId == _creds.UserId)
                        {
                            //we need to update contact detials too as there is no sync broker normally downloading this
                            IApiResponse<List<ContactDetail>> contactDetails = await _comms.GetAsync<List<ContactDetail>>(
                                $"api/person/contactDetails/{_creds.UserId}");
                            if (contactDetails.Success)
                            {
                                foreach (var cd in contactDetails.Data)
                                {
                                    cd.ServerCreated = true;
                                    await _repoProvider.InsertOrUpdate(cd);
                                }
                            }
                        }

                        #endregion

                        #region - Priority Syncs

                        List<SyncAction> prioritySync = new List<SyncAction>();

                        if (o.AffectedId == _creds.UserId)
                        {
                            // For the signed-in user, the profile is also mirrored into DBUser. An
                            // existing row is updated, or a new one is built with Id set from
                            // _creds.UserId, which equals AffectedId in this branch. Only the
                            // listed fields are copied, so other fields on an existing row keep
                            // their values.
                            DBUser currentUser =
                                await _repoProvider.Database.Table<DBUser>()
                                    .Where(z => z.Id == o.AffectedId).FirstOrDefaultAsync();

                            if (currentUser == null) currentUser = new DBUser();

                            if (profileData.Data != null)
                            {
                                currentUser.Id = _creds.UserId;
                                currentUser.ProfilePicSrc = profileData.Data.ProfilePicSrc;
                                currentUser.FirstName = profileData.Data.FirstName;
                                currentUser.LastName = profileData.Data.LastName;
                                currentUser.IdentificationNo = profileData.Data.IdentificationNo;
                                currentUser.IdentificationTypeId = profileData.Data.IdentificationTypeId;
                                currentUser.MobileNumber = profileData.Data.MobileNumber;
                                currentUser.PublicIdentifier = profileData.Data.PublicIdentifier;
                                await _repoProvider.InsertOrUpdate(currentUser);
                            }
                        }

                        #endregion

                        // Questionnaire groups are marked ServerCreated, but only their
                        // QuestionnaireItemAnswers entries are handed to the repository, each
                        // saved with its children through InsertOrUpdateWithChildrenAsync.
                        if (profileData.Data.Questionnaires != null)
                        {
                            foreach (QuestionnaireGroup questionnaire in profileData.Data.Questionnaires)
                            {
                                questionnaire.ServerCreated = true;

                                foreach (var group in questionnaire.QuestionnaireItemAnswers)
                                {
                                    group.ServerCreated = true;
                                    await _repoProvider.InsertOrUpdateWithChildrenAsync(group);
                                }
                            }
                        }
                        return new SyncActionWithData() { Success = true };
                    });

            localStep
                .MakeCustomDownloadWithPriority(
                    name: Constants.Constants.CustomSyncActions.Practitioner,
                    function: async o =>
                    {
                        // Uses the practitioner endpoint and saves the reply as a Person with
                        // IsPractitioner set. Unlike the profile handler, it does nothing with
                        // master party, contact details, DBUser or questionnaires.
                        IApiResponse<Person> profileData =
                            await _comms.GetAsync<Person>($"api/practitioner/{o.AffectedId}");

                        if (profileData.Data == null)
                        {
                            return new SyncActionWithData() { Success = profileData.Success };
                        }

                        profileData.Data.ServerCreated = true;
                        profileData.Data.IsPractitioner = true;
                        if (!string.IsNullOrEmpty(profileData.Data.Photo))
                        {
                            // Same photo handling as the profile handler: text up to the first
                            // comma is dropped, the rest is decoded from Base64, and it is saved
                            // to a file whose path becomes ProfilePicSrc.
                            profileData.Data.Photo = profileData.Data.Photo.Substring(profileData.Data.Photo.IndexOf(',') + 1);
                            var imageBytes = Convert.FromBase64String(profileData.Data.Photo);
                            IFileProvider fileProvider = FreshTinyIoCContainer.Current.Resolve<IFileProvider>();
                            var fileString =
                                await fileProvider.SaveFileToAppFolder(imageBytes, $"{_creds.UserId}_{Guid.NewGuid()}");
                            profileData.Data.ProfilePicSrc = fileString;
                        }

                        await _repoProvider.InsertOrUpdate(profileData.Data);

                        return new SyncActionWithData() { Success = true };
                    });

            localStep
                .MakeCustomDownloadWithPriority(
                    name: Constants.Constants.CustomSyncActions.ScheduledBooking,
                    function: async (o) =>
                    {
                        // Fetches a single booking, treating AffectedId as its id, and saves it
                        // before looking at its links.
                        IApiResponse<ScheduledBooking> data = await _comms.GetAsync<ScheduledBooking>($"api/scheduledBooking/{o.AffectedId}");
                        if (data.Data == null)
                        {
                            return new SyncActionWithData() { Success = data.Success };
                        }
                        data.Data.ServerCreated = true;
                        await _repoProvider.InsertOrUpdate(data.Data, true);

                        // A booking with a party queues a Patient action for that party, plus a
                        // FullConsultation action if it also has a consultation. Both are inserted
                        // and then handed to _sync.SyncData, which is awaited before the booking
                        // action reports success. A booking with a consultation but no party
                        // queues nothing, because the consultation check sits inside this branch.
                        if (data.Data.PartyId != null)
                        {
                            List<SyncAction> syncActions = new List<SyncAction>();

                            SyncAction patientSync = new SyncAction
                            {
                                FromBroker = true,
                                CustomSyncType = Constants.Constants.CustomSyncActions.Patient,
                                AffectedId = data.Data.PartyId,
                                FriendlyName = "Scheduled Bookings"
                            };

                            await _repoProvider.Insert(patientSync);

                            syncActions.Add(patientSync);

                            if (data.Data.ConsultationId != null)
                            {
                                SyncAction consSync = new SyncAction
                                {
                                    FromBroker = true,
                                    CustomSyncType = Constants.Constants.CustomSyncActions.FullConsultation,
                                    AffectedId = data.Data.ConsultationId,
                                    FriendlyName = "Scheduled Bookings"
                                };

                                await _repoProvider.Insert(consSync);

                                syncActions.Add(consSync);
                            }

                            await _sync.SyncData(syncActions);
                        }
                        return new SyncActionWithData() { Success = true };
                    });

            localStep
                .MakeCustomDownloadWithPriority(
                    name: Constants.Constants.CustomSyncActions.ScheduledBookingsForUser,
                    function: async (o) =>
                    {
                        // only download the bookings where the user is involved, all else can be downloaded individually
                        IApiResponse<List<ScheduledBooking>> data = await _comms.GetAsync<List<ScheduledBooking>>($"api/scheduledBooking/scheduledBookingsForUser", "", false,
                            false,
                            new Dictionary<string, string>()
                            {
                                {"project", App.SelectedProjectId.ToString()},
                                { "organisation-context", App.SelectedOrganisationId.ToString()}
                            });
                        if (data.Data == null)
                        {
                            return new SyncActionWithData() { Success = data.Success };
                        }
                        foreach (ScheduledBooking conf in data.Data)
                            conf.ServerCreated = true;
                        // All bookings are marked and saved in one InsertOrUpdateRange call.
                        // TriggerBackgroundSync is then called without await, so the action
                        // reports success without waiting for it.
                        await _repoProvider.InsertOrUpdateRange(data.Data);
                        _repoProvider.TriggerBackgroundSync();
                        return new SyncActionWithData() { Success = true };
                    });

            localStep
                .MakeCustomDownloadWithPriority(
                    name: Constants.Constants.CustomSyncActions.ConsultationType,
                    function: async (o) =>
                    {
                        IApiResponse<List<ConsultationType>> data = await _comms.GetAsync<List<ConsultationType>>($"api/consultationType/availableConsultationTypes", "",
                            false,
                            false,
                            new Dictionary<string, string>()
                            {
                                {"project", App.SelectedProjectId.ToString()}
                            });
                        // A successful call first empties the ConsultationType table and nine
                        // questionnaire tables, including QuestionnaireLookupValue, which the
                        // LookupValues-Latest handler also writes. Afterwards these tables hold
                        // only what this reply brings. If the reply has no data, the tables stay
                        // empty and the action still succeeds. A failed call deletes nothing and
                        // keeps the old rows.
                        if (data.Success)
                        {
                            #region - Clear Record of Questionnaires per Consultation Type -

                            await _repoProvider.Database.DeleteAllAsync<ConsultationType>();
                            await _repoProvider.Database.DeleteAllAsync<QuestionnaireCategory>();
                            await _repoProvider.Database.DeleteAllAsync<AppQuestionnaireGroup>();
                            await _repoProvider.Database.DeleteAllAsync<AppQuestionnaireCategory>();
                            await _repoProvider.Database.DeleteAllAsync<QuestionnaireGroup>();
                            await _repoProvider.Database.DeleteAllAsync<QuestionnaireItem>();
                            await _repoProvider.Database.DeleteAllAsync<QuestionnaireItemPropertyItem>();
                            await _repoProvider.Database.DeleteAllAsync<QuestionnaireDependant>();
                            await _repoProvider.Database.DeleteAllAsync<QuestionnaireItemPropertyItemSetting>();
                            await _repoProvider.Database.DeleteAllAsync<QuestionnaireLookupValue>();

                            #endregion
                        }
                        if (data.Data == null)
                        {
                            return new SyncActionWithData() { Success = data.Success };
                        }
                        foreach (ConsultationType cons in data.Data)
                        {
                            cons.ServerCreated = true;
                            // Each type is written together with its child objects through
                            // InsertOrReplaceWithChildrenAsync.
                            await _repoProvider.Database.InsertOrReplaceWithChildrenAsync(cons, true);
                        }
                        return new SyncActionWithData() { Success = true };
                    });

            localStep
                .MakeCustomDownloadWithPriority(
                    name: Constants.Constants.CustomSyncActions.Facilities,
                    function: async (o) =>
                    {
                        // The reply maps each project id to that project's facilities, so one
                        // facility can be listed under several keys.
                        IApiResponse<Dictionary<Guid, List<Facility>>> data = await _comms.GetAsync<Dictionary<Guid, List<Facility>>>($"api/user/facilitiesForApps", "", false,
                            false,
                            new Dictionary<string, string>()
                            {
                                {"project", App.SelectedProjectId.ToString()}
                            });
                        // Local facilities are cleared only when the call succeeds; a failed call
                        // leaves them in place.
                        if (data.Success)
                            await _repoProvider.Database.DeleteAllAsync<Facility>();
                        if (data.Data == null)
                        {
                            return new SyncActionWithData() { Success = data.Success };
                        }

                        // Every project's list is flattened into one list, keeping one entry for
                        // each listing.
                        List<Facility> allFacilityies = data.Data.SelectMany(e => e.Value).ToList();

                        foreach (var item in data.Data)
                        {
                            foreach (Facility facility in item.Value)
                            {
                                // Looks up the first entry with this id in the flattened list and
                                // adds a FacilityProject linking it to the key's project, each
                                // link with a new random Id. Example: facility F listed under
                                // projects P1 and P2 gives the first F entry two links, one for P1
                                // and one for P2.
                                var existFacility = allFacilityies.FirstOrDefault(z => z.Id == facility.Id);

                                if (existFacility != null)
                                {
                                    if (existFacility.FacilityProjects == null)
                                        existFacility.FacilityProjects = new List<FacilityProject>();

                                    existFacility.FacilityProjects.Add(new FacilityProject()
                                    {
                                        Id = Guid.NewGuid(),
                                        FacilityId = facility.Id,
                                        ProjectId = item.Key
                                    });
                                }
                            }
                        }

                        // Each entry is marked ServerCreated and written with its children, which
                        // carry the FacilityProject links built above.
                        foreach (var facility in allFacilityies)
                        {
                            facility.ServerCreated = true;

                            await _repoProvider.Database.InsertOrReplaceWithChildrenAsync(facility, true);
                        }

                        return new SyncActionWithData() { Success = true };
                    });

            localStep
                .MakeCustomDownloadWithPriority(
                    name: Constants.Constants.CustomSyncActions.LookupValues_First,
                    function: async (o) =>
                    {
                        // Hands the work to _localLookup.ReloadLookupCategories and returns its
                        // result as the action result.
                        return await _localLookup.ReloadLookupCategories();
                       
                    });

            localStep
                .MakeCustomDownloadWithPriority(
                    name: Constants.Constants.CustomSyncActions.LookupValues_Cdl,
                    function: async (o) =>
                    {
                        // Completes at once with success, so an action of this type fetches and
                        // stores nothing.
                        return new SyncActionWithData(){Success = true};
                       
                    });

            localStep
                .MakeCustomDownloadWithPriority(
                    name: Constants.Constants.CustomSyncActions.LookupValues_Latest,
                    function: async (o) =>
                    {
                        // Fetches one lookup value for the selected project, treating AffectedId
                        // as its id.
                        IApiResponse<LookupValue> data = await _comms.GetAsync<LookupValue>($"api/lookupValue/{o.AffectedId}", "",
                            false,
                            false,
                            new Dictionary<string, string>()
                            {
                                {"project", App.SelectedProjectId.ToString()}
                            });
                        if (data.Success)
                        {
                            if (data.Data != null)
                            {
                                // The server's LookupValue is copied field by field into a local
                                // QuestionnaireLookupValue, with LookupValueGroupId stored as
                                // QuestionnaireLookupGroupId. Fields not listed are left at their
                                // defaults.
                                QuestionnaireLookupValue dbLookupValue = new QuestionnaireLookupValue()
                                {
                                    Id = data.Data.Id,
                                    Name = data.Data.Name,
                                    QuestionnaireLookupGroupId = data.Data.LookupValueGroupId,
                                    Status = data.Data.Status,
                                    Sequence = data.Data.Sequence,
                                    ChangedBy = data.Data.ChangedBy,
                                    Datestamp = data.Data.Datestamp,
                                    ServerCreated = true
                                };

                                await _repoProvider.InsertOrUpdate(dbLookupValue);
                            }
                        }

                        // The result follows the server's Success, so a successful reply with no
                        // value also completes the action.
                        return new SyncActionWithData() { Success = data.Success };
                    });
        }
    }
}
