/*
 * Registers download-side sync handlers, each keyed by a custom sync type constant: one
 * consultation's full detail, bulk consultation queueing for a patient (two variants),
 * practitioner availability, the member card flag and family-member permissions. Each handler
 * receives a sync action o and returns SyncActionWithData. Handlers fetch over the web API through
 * comms and write to the local SQLite store through repoProvider. Follow-up SyncAction rows are
 * either only stored for later processing or also passed straight to sync.SyncData. The current
 * user's id from creds and the local database are the state shared between handlers, and only the
 * patient-app variant touches shell.
 */
using FFImageLoading;
using FreshTinyIoC;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Torretec.Interfaces.Strategy;
using DorveLor.Bootstrap.Constants;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;


namespace DorveLor.Bootstrap
{
    public class SetupCustomDownloadSyncActions : IStrategy
    {        

        /// <summary>
        /// All handlers are registered when the object is constructed. Each lambda captures comms,
        /// repoProvider, sync, creds and shell, so those services are used when a handler later
        /// runs, not during construction.
        /// </summary>
        public SetupCustomDownloadSyncActions(IWebApiComms comms, IRepoService<SQLite.SQLiteAsyncConnection> repoProvider, ISyncDataProvider<SyncAction> sync, ICredentialService creds, IShellMasterDetailContainer shell = null)
        {

            // Consultation handler. o.AffectedId is the consultation id. It saves the consultation
            // overview and its woundcare tree, ensures the practitioner and patient data are
            // present or queued, then collects digital cabinet document ids and syncs them in this
            // same run.
            this.Add(Constants.Constants.CustomSyncActions.Consultation, async o =>
            {
                try
                {
                    // Collects the id of every woundcare wound progress saved below; each id later
                    // drives one digital cabinet lookup.
                    List<Guid> woundcareWoundProgresses = new List<Guid>();
                    // Get the initial consultations data.
                    var consultationOverview = await comms.GetAsync<CYVOVAN.Core.Models.Mobile.Consultation>("api/Consultation/Overview/v3/" + o.AffectedId);

                    // If data returned.
                    if (consultationOverview.Data != null)
                    {

                        var cons = await repoProvider.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(z => z.Id == consultationOverview.Data.Id).FirstOrDefaultAsync();
                        CYVOVAN.Core.Models.Mobile.Consultation consultation = null;
                        // Save consultation to device DB.
                        await repoProvider.InsertOrUpdate(consultationOverview.Data);
                        // Reloads the just-saved consultation with its relationships, so the write
                        // at the end of this block stores that loaded graph rather than the
                        // downloaded DTO.
                        var consultationWithChildren = await repoProvider.Database.GetWithChildrenAsync<CYVOVAN.Core.Models.Mobile.Consultation>(consultationOverview.Data.Id);
                        consultation = consultationWithChildren;

                        if(consultationOverview.Data.QuestionnaireGroupAnswers != null)
                        {
                            // Each questionnaire group answer is written with its own children,
                            // separately from the consultation row.
                            foreach (var consGroup in consultationOverview.Data.QuestionnaireGroupAnswers)
                            {
                                await repoProvider.InsertOrUpdateWithChildrenAsync(consGroup);
                            }
                        }

                        if (consultationOverview.Data.WoundcareAssessment != null)
                        {
                            // Every downloaded woundcare record (assessment, progress, wound
                            // progress, wound) gets ServerCreated set before it is written, as the
                            // other downloaded entities in this file do.
                            consultationOverview.Data.WoundcareAssessment.ServerCreated = true;
                            await repoProvider.InsertOrUpdate(consultationOverview.Data.WoundcareAssessment);

                            if (consultationOverview.Data.WoundcareAssessment.WoundcareProgressDTOs != null)
                            {
                                foreach (var woundcareProgres in consultationOverview.Data.WoundcareAssessment.WoundcareProgressDTOs)
                                {
                                    woundcareProgres.ServerCreated = true;
                                    await repoProvider.InsertOrUpdate(woundcareProgres);

                                    if (woundcareProgres.WoundcareWoundProgressDTOs != null)
                                    {
                                        foreach (var woundcareWoundProgres in woundcareProgres.WoundcareWoundProgressDTOs)
                                        {
                                            woundcareWoundProgres.ServerCreated = true;
                                            await repoProvider.InsertOrUpdate(woundcareWoundProgres);
                                            // Only wound progress ids are recorded; wound ids are
                                            // not used for the cabinet lookups.
                                            woundcareWoundProgresses.Add(woundcareWoundProgres.Id);
                                        }
                                    }
                                }
                            }


                            if (consultationOverview.Data.WoundcareAssessment.WoundcareWoundDTOs != null)
                            {
                                foreach (var woundcareWound in consultationOverview.Data.WoundcareAssessment.WoundcareWoundDTOs)
                                {
                                    woundcareWound.ServerCreated = true;
                                    await repoProvider.InsertOrUpdate(woundcareWound);
                                }
                            }
                        }

                        // The practitioner, patient and banner steps, and the refresh message, run
                        // only when the reload returned a consultation.
                        if (consultation != null)
                        {
                            // Stamps the current user's id and ServerCreated on the reloaded graph
                            // and writes it again with children, over the plain insert done
                            // earlier.
                            consultation.UserId = creds.UserId;
                            consultation.ServerCreated = true;
                            await repoProvider.InsertOrUpdateWithChildrenAsync(consultation);

                            // Get the practitioner locally.
                            var practitioner = await repoProvider.Database.Table<Person>().Where(z => z.Id == consultation.PractitionerId).FirstOrDefaultAsync();

                            // If null.
                            if (practitioner == null && consultation.PractitionerId.HasValue && consultation.PractitionerId != Guid.Empty)
                            {

                                // Get the practitioner from the API.
                                var practitionerProfileData = await comms.GetAsync<Person>("api/practitioner/" + consultation.PractitionerId);

                                // If successful.
                                if (practitionerProfileData.Success)
                                {
                                    // Any data URI prefix up to the first comma is stripped so only raw
                                    // base64 reaches FromBase64String. Bad padding still
                                    // throws FormatException, and the outer catch then
                                    // reports the whole action as failed.
                                    if (!string.IsNullOrEmpty(practitionerProfileData.Data.Photo))
                                    {
                                        practitionerProfileData.Data.Photo = practitionerProfileData.Data.Photo.Substring(practitionerProfileData.Data.Photo.IndexOf(',') + 1);
                                        
                                        var data = Convert.FromBase64String(practitionerProfileData.Data.Photo);
                                        // The file provider is resolved from the global container
                                        // when this line runs, not injected through the
                                        // constructor.
                                        var fileProvider = FreshTinyIoCContainer.Current.Resolve<IFileProvider>();
                                        // The file name is the user id plus a new Guid, so each
                                        // download writes a new file; ProfilePicSrc holds the path
                                        // that comes back.
                                        var path = await fileProvider.SaveFileToAppFolder(data, $"{creds.UserId}_{Guid.NewGuid()}");
                                        practitionerProfileData.Data.ProfilePicSrc = path;
                                        
                                    }
                                    // Flags set before the practitioner row is saved; these apply
                                    // whether or not a photo was present.
                                    practitionerProfileData.Data.IsPractitioner = true;
                                    practitionerProfileData.Data.ServerCreated = true;
                                    await repoProvider.InsertOrUpdate(practitionerProfileData.Data);
                                }
                            }

                            // Check for the patients
                            var patientDownloaded = await repoProvider.Database.Table<Patient>().Where(z => z.Id == consultationOverview.Data.PatientId).CountAsync() > 0;

                            // If not downloaded.
                            if (!patientDownloaded)
                            {
                                // Save the patientsd to do
                                await repoProvider.InsertOrUpdate(new SyncAction(typeof(DigitalCabinetDocument))
                                {
                                    GroupingId = o.AffectedId,
                                    AffectedId = consultationOverview.Data.PatientId,
                                    CustomSyncType = Constants.Constants.CustomSyncActions.Patient,
                                    FriendlyName = "History",
                                });
                            }

                            // Looks for any unprocessed PatientBanner action for any patient. If
                            // one is pending for patient B while this consultation is for patient
                            // A, no action is added for A.
                            var bannerSyncActions = await repoProvider.Database.Table<SyncAction>().Where(c => c.Processed == false && c.CustomSyncType == Constants.Constants.CustomSyncActions.PatientBanner).ToListAsync();
                            if (bannerSyncActions.Count == 0)
                            {
                                var patientBannerSyncAction = new SyncAction()
                                {
                                    FromBroker = true,
                                    CustomSyncType = Constants.Constants.CustomSyncActions.PatientBanner,
                                    AffectedId = consultationOverview.Data.PatientId,
                                };
                                await repoProvider.Insert(patientBannerSyncAction);
                            }

                            // Subscribers receive this only if they subscribe to RefreshPatient
                            // with a string sender type and the patient id's type as the argument.
                            MessagingCenter.Instance.Send("PatientUpdatedMessage", "RefreshPatient", consultationOverview.Data.PatientId);
                        }
                    }


                    #region Woundcare
                    // Gathers document ids from both woundcare and consultation cabinets;
                    // duplicates are removed before actions are created.
                    List<Guid> docsToDownload = new List<Guid>();

                    if (woundcareWoundProgresses.Count > 0)
                    {
                        foreach (var woundcareWoundProgres in woundcareWoundProgresses)
                        {
                            // One API call per recorded wound progress id. The first failed call
                            // returns failure, and rows already written stay in the local store.
                            var woundCareDigitalCabinets = await comms.GetAsync<List<DigitalCabinet>>("api/DigitalCabinet/ByReference/" + woundcareWoundProgres);

                            if (!woundCareDigitalCabinets.Success)
                                return new SyncActionWithData { Success = false };
                            // A successful response with null Data is treated as an empty list.
                            foreach (var digitalCabinet in woundCareDigitalCabinets.Data ?? new List<DigitalCabinet>())
                            {
                                digitalCabinet.ServerCreated = true;
                                await repoProvider.InsertOrUpdate(digitalCabinet);
                                docsToDownload.Add(digitalCabinet.DigitalCabinetDocumentId);
                            }
                        }
                    }


                    #endregion

                    // Get the images
                    var consultationDigitalCabinets = await comms.GetAsync<List<DigitalCabinet>>($"api/DigitalCabinet/ByReference/{o.AffectedId}");

                    // A failed request fails the action; one that returns no data adds no documents.
                    if (!consultationDigitalCabinets.Success)
                        return new SyncActionWithData { Success = false };
                    foreach (var digitalCabinet in consultationDigitalCabinets.Data ?? new List<DigitalCabinet>())
                    {
                        digitalCabinet.ServerCreated = true;
                        await repoProvider.InsertOrUpdate(digitalCabinet);
                        docsToDownload.Add(digitalCabinet.DigitalCabinetDocumentId);
                    }

                    List<SyncAction> docSyncActions = new List<SyncAction>();

                    // Distinct keeps one action per document: ids [A, B, A] yield two SyncAction
                    // rows.
                    foreach (var doc in docsToDownload.Distinct().ToList())
                    {
                        // Each document action is grouped under the consultation id, so it shares
                        // the grouping used by the queued patient action.
                        var docSync = new SyncAction(typeof(DigitalCabinetDocument))
                        {
                            GroupingId = o.AffectedId,
                            AffectedId = doc
                        };
                        docSyncActions.Add(docSync);
                        // Rows are stored before SyncData runs, and the same list is handed over,
                        // so these documents are processed in this run instead of waiting in the
                        // queue.
                        await repoProvider.InsertOrUpdate(docSync);
                    }

                    await sync.SyncData(docSyncActions);

                    // Reached only when both cabinet requests (every woundcare one and the
                    // consultation one) succeeded and no exception occurred.
                    return new SyncActionWithData { Success = true };
                }
                catch (Exception)
                {
                    // Any exception, such as a photo FormatException or a database error, turns
                    // into failure; writes done before it are not undone.
                    return new SyncActionWithData { Success = false };
                }
            });

            // o.AffectedId is the patient id. For each consultation, two actions are created, both
            // grouped by and affecting the consultation id: a plain Consultation action and a
            // FullConsultation one. Three consultations give six rows, all synced in one call.
            this.Add(Constants.Constants.CustomSyncActions.FullPatientAndConsultations, async o =>
            {
                try
                {
                    // Get the initial consultations data.
                    var consultations = await comms.GetAsync<List<Consultation>>($"api/patient/consultations/{o.AffectedId}");


                    List<SyncAction> newSyncActions = new List<SyncAction>();

                    // Only Data is checked, not Success, so a response with null Data returns
                    // Success=true with nothing queued.
                    if (consultations.Data != null)
                    {

                        foreach (var c in consultations.Data)
                        {


                            var newSyncaction = new SyncAction(typeof(Consultation))
                            {
                                GroupingId = c.Id,
                                AffectedId = c.Id
                            };

                            // Insert is used, not InsertOrUpdate, so each run adds new rows even
                            // for consultations already queued.
                            await repoProvider.Insert(newSyncaction);
                            newSyncActions.Add(newSyncaction);


                            var newSyncaction2 = new SyncAction(typeof(Consultation), Constants.Constants.CustomSyncActions.FullConsultation)
                            {
                                GroupingId = c.Id,
                                AffectedId = c.Id
                            };

                            await repoProvider.Insert(newSyncaction2);
                            newSyncActions.Add(newSyncaction2);
                        }

                        // All actions are handed to SyncData together after the loop, so the sync
                        // runs once per patient, not once per consultation.
                        await sync.SyncData(newSyncActions);
                    }

                    return new SyncActionWithData { Success = true };
                }
                catch
                {
                    return new SyncActionWithData { Success = false };
                }
            });

            // Same flow as the handler above, with the patient-app endpoint. Consultation
            // navigation on shell is turned off while it runs and turned back on in both the
            // success and catch paths.
            this.Add(Constants.Constants.CustomSyncActions.FullPatientAndConsultationsPatientApp, async o =>
            {
                try
                {
                    // Set before the request, so navigation stays disabled for the whole download
                    // and enqueue.
                    shell.ConsultationNavigationActive = false;
                    // Get the initial consultations data.
                    var consultations = await comms.GetAsync<List<Consultation>>($"api/patient/consultationsPatientsApp/{o.AffectedId}");


                    List<SyncAction> newSyncActions = new List<SyncAction>();

                    if (consultations.Data != null)
                    {

                        foreach (var c in consultations.Data)
                        {


                            var newSyncaction = new SyncAction(typeof(Consultation))
                            {
                                GroupingId = c.Id,
                                AffectedId = c.Id
                            };

                            await repoProvider.Insert(newSyncaction);
                            newSyncActions.Add(newSyncaction);


                            var newSyncaction2 = new SyncAction(typeof(Consultation), Constants.Constants.CustomSyncActions.FullConsultation)
                            {
                                GroupingId = c.Id,
                                AffectedId = c.Id
                            };

                            await repoProvider.Insert(newSyncaction2);
                            newSyncActions.Add(newSyncaction2);
                        }

                        await sync.SyncData(newSyncActions);
                    }
                    shell.ConsultationNavigationActive = true;
                    return new SyncActionWithData { Success = true };
                }
                catch
                {
                    shell.ConsultationNavigationActive = true;
                    return new SyncActionWithData { Success = false };
                }
            });

            #region User Availability
            // Refreshes the current user's latest availability. A user whose PractitionerId is
            // null or empty counts as success with no call. A missing local Person throws, and the
            // catch returns failure.
            this.Add(Constants.Constants.CustomSyncActions.PractitionerAvailability, async o =>
            {
                try
                {
                    var currentUser = await repoProvider.Database.Table<Person>().Where(z => z.Id == creds.UserId).FirstOrDefaultAsync();
                    if (currentUser.PractitionerId == null || currentUser.PractitionerId == Guid.Empty) 
                        return new SyncActionWithData { Success = true };

                    // Get the api data
                    var latestUserAvailabilityHistory = await comms.GetAsync<UserAvailabilityHistory>($"api/practitioner/latestUserAvailabilityHistory/{currentUser.PractitionerId}");

                    if(latestUserAvailabilityHistory.Data != null)
                    {
                        // Removes every local availability row for this practitioner before
                        // inserting the latest one, so at most that single row remains afterwards.
                        var latestCurrents = await repoProvider.Database.Table<UserAvailabilityHistory>().Where(z => z.UserId == currentUser.PractitionerId).ToListAsync();

                        foreach(var latestCurrent in latestCurrents)
                        {
                            await repoProvider.Delete(latestCurrent);
                        }

                        await repoProvider.InsertOrUpdate(latestUserAvailabilityHistory.Data);
                        return new SyncActionWithData { Success = true };
                    }

                    // Null Data is failure, and the local rows are left untouched because deletion
                    // happens only after data arrives.
                    return new SyncActionWithData { Success = false };
                }
                catch
                {
                    return new SyncActionWithData { Success = false };
                }
            });
            #endregion

            #region Member Card Loaded
            // No try/catch here, so a thrown request or database error propagates to the caller
            // instead of becoming Success=false.
            this.Add(Constants.Constants.CustomSyncActions.MemberCardLoaded, async o =>
            {
                var primaryMemberCardLoaded = await comms.GetAsync<bool>($"api/patient/primaryMemberCardLoaded/{creds.UserId}");
                if (primaryMemberCardLoaded.Success)
                {
                    // Reads the current user's local Person and overwrites only
                    // PrimaryMemberCardLoaded with the server's bool; a missing row would throw on
                    // the assignment.
                    var person = await repoProvider.Database.Table<Person>().Where(z => z.Id == creds.UserId).FirstOrDefaultAsync();
                    person.PrimaryMemberCardLoaded = primaryMemberCardLoaded.Data;

                    await repoProvider.InsertOrUpdate(person);

                    return new SyncActionWithData { Success = true };
                }
                return new SyncActionWithData { Success = false };
            });
            #endregion


            #region Get Patient Permissions

            // Queues a PatientWithConsultations action for each family member returned, or for the
            // current user when none are returned. Rows are only inserted with FromBroker set, not
            // synced here.
            this.Add(Constants.Constants.CustomSyncActions.GetAllPatientPermissions, async o =>
            {
                var permissions = await comms.GetAsync<List<Patient>>("api/patient/familyMembers/" + creds.UserId.ToString());


                // With null Data, the user's own action is still queued, but the result mirrors
                // the response's Success flag.
                if (permissions.Data == null)
                {
                    var newSyncaction2 = new SyncAction(typeof(Patient), Constants.Constants.CustomSyncActions.PatientWithConsultations)
                    {
                        AffectedId = creds.UserId,
                        FromBroker = true
                    };

                    await repoProvider.Insert(newSyncaction2);

                    return new SyncActionWithData { Success = permissions.Success };
                }


                // Two family members give two rows. The current user gets one only if the server
                // includes them in the list.
                if (permissions.Data.Count > 0)
                {
                    foreach (var fam in permissions.Data)
                    {
                        var newSyncaction2 = new SyncAction(typeof(Patient), Constants.Constants.CustomSyncActions.PatientWithConsultations)
                        {
                            AffectedId = fam.Id,
                            FromBroker = true
                        };

                        await repoProvider.Insert(newSyncaction2);
                    }

                }
                else
                {
                    // An empty list falls back to a single action for the current user, and the
                    // result is still success.
                    var newSyncaction2 = new SyncAction(typeof(Patient), Constants.Constants.CustomSyncActions.PatientWithConsultations)
                    {
                        AffectedId = creds.UserId,
                        FromBroker = true
                    };

                    await repoProvider.Insert(newSyncaction2);
                }

                return new SyncActionWithData { Success = true };
            });

            #endregion
        }
    }
}
