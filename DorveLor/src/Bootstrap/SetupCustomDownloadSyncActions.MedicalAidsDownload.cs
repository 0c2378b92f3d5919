/*
 * Registers a custom download handler under the LastModifiedMedicalaids sync key, which either
 * deletes a local patient or pulls a person's full patient profile from the server into the local
 * database. Control runs from the delete check to a person lookup that confirms the person is a
 * patient, then a profile fetch scoped to the selected project. It then relinks master and child
 * patient ids, saves the photo to a file, and upserts the patient with its related collections.
 * Finally it queues follow-up sync actions for consultations and digital cabinet documents and
 * broadcasts a refresh message. The handler works through the class's _repoProvider, _comms,
 * _creds, _selectedUser and _sync fields, and each exit reports only a Success flag back to the
 * sync engine.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using FreshMvvm;
using FreshTinyIoC;
using DorveLor.Providers.Interfaces;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.PushNotifications;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Torretec.Interfaces.Strategy;
using Newtonsoft.Json;
using Repository.Models;
using Repository.Models.DbModels;


namespace DorveLor.Bootstrap
{
    public partial class SetupCustomDownloadSyncActions : IStrategy
    {
        /// <summary>
        /// Only registers the handler; the lambda runs later, once per sync message carrying this
        /// custom action key.
        /// </summary>
        public void Execute()
        {
            SyncProviderActions.AddCustomDownload(Constants.Constants.CustomSyncActions.LastModifiedMedicalaids,
                async (o) =>
                {
                    // A delete succeeds whether or not the patient exists locally, so repeating
                    // the same delete message is harmless.
                    if (o.MessageActionType == (int)SyncMessageActionType.Delete)
                    {
                        var patient = await _repoProvider.Database.Table<Patient>().FirstOrDefaultAsync(q => o.AffectedId == q.Id);
                        if (patient != null)
                            await _repoProvider.Delete(patient);

                        return new SyncActionWithData {Success = true};
                    }

                    if (o.AffectedId == Guid.Empty)
                        return new SyncActionWithData {Success = true};

                    // The person record is fetched first only to learn IsPatient; a missing body
                    // fails the action so it can be tried again.
                    var personData = await _comms.GetAsync<Person>(string.Format("api/person/{0}", o.AffectedId), "", false, false, null, null);
                    if (personData.Data == null)
                    {
                        return new SyncActionWithData {Success = false};
                    }

                    // Non-patients are acknowledged as success without storing anything.
                    if (!personData.Data.IsPatient)
                        return new SyncActionWithData {Success = true};

                    var includeAddress = true;
                    var includeContactDetail = true;
                    var includeNextOfKin = true;
                    var includeConsultations = false;
                    var includeQuestionnaires = true;
                    var includePic = true;
                    var includeMedicalAid = true;
                    var includeVouchers = true;

                    if (o.AffectedId == Guid.Empty)
                        return new SyncActionWithData {Success = true};

                    var headers = new Dictionary<string, string>
                    {
                        {"project", App.SelectedProjectId.ToString()}
                    };
                    // Booleans format as "True"/"False", so the query reads e.g.
                    // includeAddress=True&includeConsultations=False; the project header scopes
                    // the result to App.SelectedProjectId.
                    var profileData = await _comms.GetAsync<Patient>(
                        string.Format("api/patient/{0}?includeAddress={1}&includeContactDetail={2}&includeNextOfKin={3}&includeConsultations={4}&includeQuestionnaires={5}&includePic={6}&includeMedicalAid={7}&includeVouchers={8}",
                            o.AffectedId, includeAddress, includeContactDetail, includeNextOfKin, includeConsultations, includeQuestionnaires, includePic, includeMedicalAid, includeVouchers),
                        "", false, false, headers, null);
                    if (profileData.Data == null)
                    {
                        // Unlike the person lookup, an empty profile reports whatever the call
                        // reported, so a successful empty response counts as done.
                        return new SyncActionWithData {Success = profileData.Success};
                    }

                    if (_selectedUser != null)
                    {
                        // When the selected person resolves on the server to a different patient
                        // id (a master record), the local row is pointed at that master and the
                        // selection switches to it; e.g. selected A, server returns B, so row A
                        // gets MasterPartyId B and SelectedPatientId becomes B.
                        if (_selectedUser.SelectedPersonId == o.AffectedId && profileData.Data.Id != o.AffectedId)
                        {
                            var existing = await _repoProvider.Database.Table<Patient>().FirstOrDefaultAsync(z => z.Id == o.AffectedId);
                            if (existing != null)
                            {
                                existing.MasterPartyId = profileData.Data.Id;
                                await _repoProvider.InsertOrUpdate(existing, false, false, null, null, null);
                            }

                            _selectedUser.SelectedPatientId = profileData.Data.Id;
                        }
                    }

                    // Local patients listed as children of this master are re-pointed at it, one
                    // upsert per child.
                    if (profileData.Data.ChildMasterPatientIds != null)
                    {
                        var existing = await _repoProvider.Database.Table<Patient>().Where(z => profileData.Data.ChildMasterPatientIds.Contains(z.Id)).ToListAsync();
                        foreach (var child in existing)
                        {
                            child.MasterPartyId = profileData.Data.Id;
                            await _repoProvider.InsertOrUpdate(child, false, false, null, null, null);
                        }
                    }

                    // These stamps are set before the insert so the stored row is tied to the
                    // project and to the user whose credentials downloaded it.
                    profileData.Data.ProjectId = App.SelectedProjectId;
                    profileData.Data.ServerCreated = true;
                    profileData.Data.ProfileUsedToDownload = _creds.UserId;
                    profileData.Data.AppId = App.SelectedProjectId;

                    if (!string.IsNullOrEmpty(profileData.Data.Photo))
                    {
                        // Strips any data-URI prefix up to the first comma. Base64 text has no
                        // comma, so a bare Base64 string is kept whole.
                        profileData.Data.Photo = profileData.Data.Photo.Substring(profileData.Data.Photo.IndexOf(',') + 1);
                        // A string that is not valid Base64 after stripping makes this throw,
                        // ending the handler before anything else is stored.
                        var document = Convert.FromBase64String(profileData.Data.Photo);
                        var dep = FreshTinyIoCContainer.Current.Resolve<IFileProvider>();
                        // The name joins the user id with a fresh Guid, so every download writes a
                        // new file and ProfilePicSrc points at the latest one.
                        var path = await dep.SaveFileToAppFolder(document, string.Format("{0}_{1}", _creds.UserId, Guid.NewGuid()));
                        profileData.Data.ProfilePicSrc = path;
                    }

                    // The patient row is written before its related collections.
                    await _repoProvider.InsertOrUpdate(profileData.Data, false, false, null, null, null);

                    if (profileData.Data.Addresses != null)
                        await _repoProvider.InsertOrUpdateRange(profileData.Data.Addresses, false, false, null, null, null);

                    if (profileData.Data.ContactDetails != null)
                    {
                        // Each related item is flagged ServerCreated before its range upsert,
                        // marking it as having come from the server.
                        foreach (var c in profileData.Data.ContactDetails)
                            c.ServerCreated = true;
                        await _repoProvider.InsertOrUpdateRange(profileData.Data.ContactDetails, false, false, null, null, null);
                    }

                    if (profileData.Data.NextOfKins != null)
                    {
                        foreach (var c in profileData.Data.NextOfKins)
                            c.ServerCreated = true;
                        await _repoProvider.InsertOrUpdateRange(profileData.Data.NextOfKins, false, false, null, null, null);
                    }

                    if (profileData.Data.Consultations != null)
                    {
                        foreach (var c in profileData.Data.Consultations)
                            c.ServerCreated = true;
                        await _repoProvider.InsertOrUpdateRange(profileData.Data.Consultations, false, false, null, null, null);
                    }

                    if (profileData.Data.PersonVouchers != null)
                    {
                        foreach (var c in profileData.Data.PersonVouchers)
                            c.ServerCreated = true;
                        await _repoProvider.InsertOrUpdateRange(profileData.Data.PersonVouchers, false, false, null, null, null);
                    }

                    if (profileData.Data.Questionnaires != null)
                    {
                        // Questionnaires are not upserted themselves; each answer group is saved
                        // with its children, carrying the questionnaire data down through it.
                        foreach (var questionnaire in profileData.Data.Questionnaires)
                        {
                            questionnaire.ServerCreated = true;
                            foreach (var group in questionnaire.QuestionnaireItemAnswers)
                            {
                                group.ServerCreated = true;
                                await _repoProvider.InsertOrUpdateWithChildrenAsync(group, false, false, null, null, null);
                            }
                        }
                    }

                    if (profileData.Data.MedicalAids != null)
                    {
                        foreach (var c in profileData.Data.MedicalAids)
                            c.ServerCreated = true;
                        await _repoProvider.InsertOrUpdateRange(profileData.Data.MedicalAids, false, false, null, null, null);
                    }

                    // Consultations are excluded from the profile request, so a separate
                    // LastModifiedConsultations action for the same person is stored for the sync
                    // engine to pick up.
                    var newSyncaction2 = new SyncAction(typeof(Consultation), Constants.Constants.CustomSyncActions.LastModifiedConsultations)
                    {
                        AffectedId = o.AffectedId
                    };
                    await _repoProvider.Insert(newSyncaction2, false, false, null, null, null);

                    // When the synced person is the logged-in user, the profile's name,
                    // identification, mobile and picture are copied into the DBUser row, creating
                    // one if none exists.
                    if (o.AffectedId == _creds.UserId)
                    {
                        var currentUser = await _repoProvider.Database.Table<DBUser>().Where(z => z.Id == o.AffectedId).FirstOrDefaultAsync();
                        if (currentUser == null)
                            currentUser = new DBUser();

                        if (profileData.Data != null)
                        {
                            currentUser.Id = _creds.UserId;
                            currentUser.ProfilePicSrc = profileData.Data.ProfilePicSrc;
                            currentUser.FirstName = profileData.Data.FirstName;
                            currentUser.LastName = profileData.Data.LastName;
                            currentUser.IdentificationNo = profileData.Data.IdentificationNo;
                            currentUser.IdentificationTypeId = profileData.Data.IdentificationTypeId;
                            currentUser.MobileNumber = profileData.Data.MobileNumber;
                            await _repoProvider.InsertOrUpdate(currentUser, false, false, null, null, null);
                        }
                    }

                    var docsToDownload = new List<Guid>();
                    // Cabinets are looked up by the person's id as the reference; a failed call
                    // fails the whole action even though the profile is already stored.
                    var patientCabinets = await _comms.GetAsync<List<DigitalCabinet>>("api/DigitalCabinet/ByReference/" + o.AffectedId.ToString(), "", false, false, null, null);
                    if (!patientCabinets.Success)
                        return new SyncActionWithData { Success = false };
                    foreach (var digitalCabinet in patientCabinets.Data ?? new List<DigitalCabinet>())
                    {
                        digitalCabinet.ServerCreated = true;
                        // The existing row is read before the upsert below; read afterwards, its
                        // DateStamp would always match and no document would ever be re-queued.
                        var exist = await _repoProvider.Database.Table<DigitalCabinet>().Where(q => q.Id == digitalCabinet.Id).FirstOrDefaultAsync();
                        await _repoProvider.InsertOrUpdate(digitalCabinet, false, false, null, null, null);

                        // An unchanged DateStamp on a cabinet already held locally means its
                        // document is skipped; new or changed cabinets queue their document id.
                        if (exist != null && exist.DateStamp == digitalCabinet.DateStamp)
                        {
                            var existDocument = await _repoProvider.Database.Table<DigitalCabinet>().Where(q => q.Id == digitalCabinet.Id).CountAsync();
                            if (existDocument > 0)
                                continue;
                        }

                        docsToDownload.Add(digitalCabinet.DigitalCabinetDocumentId);
                    }

                    var docSyncActions = new List<SyncAction>();
                    foreach (var doc in docsToDownload)
                    {
                        // Each document action is grouped under the patient id and persisted
                        // before the whole list is handed to SyncData.
                        var docSync = new SyncAction(typeof(DigitalCabinetDocument), null)
                        {
                            GroupingId = o.AffectedId,
                            AffectedId = doc
                        };
                        docSyncActions.Add(docSync);
                        await _repoProvider.InsertOrUpdate(docSync, false, false, null, null, null);
                    }

                    // Runs the queued document downloads right away, within this handler.
                    await _sync.SyncData(docSyncActions);

                    // Subscribers to "PatientUpdatedMessage" get the patient id so open views can
                    // reload it.
                    Xamarin.Forms.MessagingCenter.Instance.Send<string, Guid>("PatientUpdatedMessage", "RefreshPatient", o.AffectedId.Value);

                    return new SyncActionWithData {
                        Success = true
                    };
                });
        }
    }

}
