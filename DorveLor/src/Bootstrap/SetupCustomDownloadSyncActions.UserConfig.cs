/*
 * Downloads the mobile configuration from "api/config" and, only when that call succeeds, clears
 * the local configuration tables and refills them from the response: the user's app, organisations
 * with their permissions and role links, projects, role questionnaire groups and excluded objects.
 * It then reloads the organisation permissions into App, and every permission check after that
 * point reads them. Based on those permissions it either stores sync actions for a later run or
 * stores them and runs them at once through _sync.SyncData. The order of steps matters: tables are
 * cleared before they are written, permissions are loaded before they are checked, and the
 * selected project's headers are set on _comms before the project settings sync runs.
 */
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Torretec.Interfaces.Strategy;
using Newtonsoft.Json;
using Repository.Models;
using Repository.Models.DbModels.Ext;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DorveLor.Bootstrap
{
    public partial class SetupCustomDownloadSyncActions : IStrategy
    {
        /// <summary>
        /// Returns a failed result only when the config download fails. Every later step either
        /// completes or throws, because nothing here catches exceptions.
        /// </summary>
        public async Task<ISyncActionWithData> DoWork()
        {
            var result = await _comms.GetAsync<CYVOVAN.Core.Models.Mobile.Config>("api/config");
            if (result.Success == true)
            {
                // The deletes run only after a successful download, so a failed download leaves
                // the previous configuration in place. Clearing first also stops rows the server
                // no longer sends from lingering.
                await _repoProvider.Database.DeleteAllAsync<CYVOVAN.Core.Models.Mobile.App>();
                await _repoProvider.Database.DeleteAllAsync<CYVOVAN.Core.Models.Mobile.Organisation>();

                await _repoProvider.Database.DeleteAllAsync<CYVOVAN.Core.Models.Mobile.PermissionWithRights>();
                await _repoProvider.Database.DeleteAllAsync<CYVOVAN.Core.Models.Mobile.RoleQuestionnaireGroup>();
                await _repoProvider.Database.DeleteAllAsync<CYVOVAN.Core.Models.Mobile.ExcludedObjectModel>();
                await _repoProvider.Database.DeleteAllAsync<CYVOVAN.Core.Models.Mobile.OrgUserRole>();
            }
            else
            {
                // Returns before any table or preference is touched.
                return new SyncActionWithData() { Success = false };
            }

            // This flag is set on every successful sync, even when no organisations are returned.
            Preferences.Set("UseNewPermissionFormat", true);
            // FindAsync returns null when the user row is absent (a first sign-in runs this before
            // the profile is saved), so the row is created here.
            var user = await _repoProvider.Database.FindAsync<DBUser>(_creds.UserId) ?? new DBUser { Id = _creds.UserId };
            // Only AppId is changed, and the existing row is otherwise kept. The code relies on
            // result.Data being present whenever Success is true.
            user.AppId = result.Data.AppId;
            await _repoProvider.InsertOrUpdate(user);

            foreach (var org in result.Data.Organisations)
            {
                if (org.PermissionsWithRights != null)
                {
                    foreach (var x in org.PermissionsWithRights)
                    {
                        // Each sync gives every permission a new Guid. This cannot collide with
                        // old rows because the table was just emptied. Setting UserId and
                        // OrganisationId links each permission to the organisation it is stored
                        // with below.
                        x.Id = Guid.NewGuid();
                        x.UserId = _creds.UserId;
                        x.OrganisationId = org.Id;
                    }
                }
                if (org.RoleIds != null)
                {
                    // These flags turn on as soon as any organisation has a non-null RoleIds list,
                    // even an empty one, and nothing here turns them off again.
                    Preferences.Set("UseNewPatientQuestionnairesFormat", true);
                    Preferences.Set("UseAppQuestionnaires", true);
                    foreach (var x in org.RoleIds)
                    {
                        // Writes one OrgUserRole row per role id, each with a new Guid. For
                        // example, an organisation with two role ids produces two rows.
                        await _repoProvider.Database.InsertOrReplaceAsync(new CYVOVAN.Core.Models.Mobile.OrgUserRole()
                        {
                            Id = Guid.NewGuid(),
                            UserId = _creds.UserId,
                            OrganisationId = org.Id,
                            RoleId = x
                        });
                    }
                }
                // The organisation is written after its child permissions have been given ids and
                // links, so those children are stored with valid keys.
                await _repoProvider.Database.InsertOrReplaceWithChildrenAsync(org);
            }
            foreach (var org in result.Data.Projects)
            {
                // Each project is matched to its organisation by InternalId. For example, a
                // project with OrganisationInternalId 7 gets the Id of the organisation whose
                // InternalId is 7. If no organisation matches, OrganisationId keeps the value that
                // came from the server.
                var orgBacklink = result.Data.Organisations.FirstOrDefault(z => z.InternalId == org.OrganisationInternalId);
                if (orgBacklink != null) org.OrganisationId = orgBacklink.Id;
                await _repoProvider.Database.InsertOrReplaceWithChildrenAsync(org);
            }

            foreach (var rq in result.Data.RoleQuestionnaireGroups)
            {
                // Each sync gives every role questionnaire group a new Id, which is safe because
                // its table was just cleared.
                rq.Id = Guid.NewGuid();
                await _repoProvider.Database.InsertOrReplaceWithChildrenAsync(rq);
            }

            foreach (var eo in result.Data.ExcludedObjects)
            {
                if (eo.ExtendedSettings != null)
                {
                    foreach (var x in eo.ExtendedSettings)
                    {
                        x.Id = Guid.NewGuid();
                        // Points each extended setting at its excluded object, so the settings
                        // stay attached when written with their parent.
                        x.ApplicationObjectSettingId = eo.Id;
                    }
                }
                await _repoProvider.Database.InsertOrReplaceWithChildrenAsync(eo);
            }

            // This must run after the inserts above, because every permission check below reads
            // App.UserPermissionWithRights as rebuilt from those rows.
            await App.LoadOrgPermissions(_creds.UserId, _repoProvider, true);

            // When the user lacks ViewOwnHistory, the FamilyMembers action is both stored and
            // synced immediately, rather than left for a later run.
            if (!App.UserPermissionWithRights.Any(z => z.Permission == Repository.PermissionList.ViewOwnHistory))
            {
                var action1 = new SyncAction()
                {
                    FromBroker = true,
                    MobileDbType = Constants.Constants.CustomSyncActions.FamilyMembers,
                    CustomSyncType = Constants.Constants.CustomSyncActions.FamilyMembers,
                    AffectedId = _creds.UserId,
                    FriendlyName = "History"
                };
                await _repoProvider.Insert(action1);
                await _sync.SyncData(new List<SyncAction>() { action1 });
            }

            // Dig in around Wound configuration
            if (App.UserPermissionWithRights.Any(z => z.Permission == Repository.PermissionList.ConfigureWounds))
            {
                // The woundcare actions are only stored here and are not synced. Their Priority
                // values, 20 to 26, fix their relative order within the InitialSync group.
                await _repoProvider.Insert(new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.WoundcareCategory), null)
                {
                    Priority = 20,
                    FriendlyName = "Wound Categories",
                    GroupingId = Constants.Constants.CustomSyncActions.InitialSync
                });

                await _repoProvider.Insert(new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.WoundcareSubType), null)
                {
                    Priority = 22,
                    FriendlyName = "Wound Sub types",
                    GroupingId = Constants.Constants.CustomSyncActions.InitialSync
                });
                await _repoProvider.Insert(new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.WoundcareType), null)
                {
                    Priority = 23,
                    FriendlyName = "Wound Types",
                    GroupingId = Constants.Constants.CustomSyncActions.InitialSync
                });
                await _repoProvider.Insert(new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.WoundcareLocation), null)
                {
                    Priority = 25,
                    FriendlyName = "Locations",
                    GroupingId = Constants.Constants.CustomSyncActions.InitialSync
                });
                await _repoProvider.Insert(new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.WoundcareStockItem), null)
                {
                    Priority = 26,
                    FriendlyName = "Stock Items",
                    GroupingId = Constants.Constants.CustomSyncActions.InitialSync
                });
            }

            if (App.UserPermissionWithRights.Any(z => z.Permission == Repository.PermissionList.CreateNewConsultation))
            {
                // Scheduled consultations are queued only in a service provider environment. Users
                // without CreateNewConsultation instead have consultation downloads switched off
                // for the whole environment.
                if (Constants.Constants.CurrentAppConfigEnvironment.IsServiceProvider)
                {
                    await _repoProvider.Insert(new SyncAction()
                    {
                        FromBroker = true,
                        CustomSyncType = Constants.Constants.CustomSyncActions.ScheduledConsultations,
                        AffectedId = _creds.UserId,
                        Priority = 2,
                        FriendlyName = "Scheduled Consultations",
                        GroupingId = Constants.Constants.CustomSyncActions.InitialSync
                    });
                }
            }
            else
            {
                Constants.Constants.CurrentAppConfigEnvironment.DownloadConsultations = false;
            }

            // The first project becomes the selected one. The new header dictionary replaces any
            // existing CustomHeaders. Because this happens before the project settings sync below,
            // those requests carry the project and organisation context. If there are no projects,
            // the headers are left unchanged.
            var project = result.Data.Projects.FirstOrDefault();
            if (project != null)
            {
                App.SelectedProjectId = project.Id;
                App.SelectedOrganisationId = project.OrganisationId;
                _comms.CustomHeaders = new Dictionary<string, string>() {
                 { "project", App.SelectedProjectId.ToString() },
                 { "organisation-context", App.SelectedOrganisationId.ToString() }
                };
            }

            // The scheduled bookings action is only stored, with the same priority as scheduled
            // consultations, and runs later with the InitialSync group.
            if (App.UserPermissionWithRights.Any(z => z.Permission == Repository.PermissionList.CreateBookingForClient))
            {
                await _repoProvider.Insert(new SyncAction()
                {
                    FromBroker = true,
                    CustomSyncType = Constants.Constants.CustomSyncActions.ScheduledBookingInitial,
                    AffectedId = _creds.UserId,
                    Priority = 2,
                    FriendlyName = "Scheduled Bookings",
                    GroupingId = Constants.Constants.CustomSyncActions.InitialSync
                });
            }

            // This action is not stored. It is passed straight to SyncData below.
            var action = new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.QuestionnaireGroupAnswer), null)
            {
                CustomSyncType = Constants.Constants.CustomSyncActions.ProjectSettings,
                FromBroker = true
            };

            // Uses the user's saved ProjectId. When that is Guid.Empty, it falls back to the first
            // downloaded project's Id, and to null when no projects were returned.
            var action2 = new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.QuestionnaireGroupAnswer), null)
            {
                CustomSyncType = Constants.Constants.CustomSyncActions.ProjectSettingDocuments,
                AffectedId = user.ProjectId != Guid.Empty ? user.ProjectId : result.Data.Projects.FirstOrDefault()?.Id,
                FromBroker = true
            };

            // Both project settings actions run now, before the questionnaire actions below. At
            // this point the custom headers for the selected project are already in effect.
            await _sync.SyncData(new List<SyncAction>() { action, action2 });


            if (App.UserPermissionWithRights.Any(z => z.Permission == Repository.PermissionList.ConfigureQuestionnaires))
            {
                // The three questionnaire actions are stored and also synced immediately. action3
                // and action5 share Priority 12.
                var action3 = new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.ConsultationBatchType), null)
                {
                    FromBroker = true,
                    WithChildren = true,
                    Url = "api/ConsultationBatchType/GetAvailableConsultationBatchTypes",
                    Priority = 12,
                    FriendlyName = "Questionnaire Metadata",
                    GroupingId = Constants.Constants.CustomSyncActions.InitialSync
                };
                await _repoProvider.Insert(action3);

                var action4 = new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.QAProcess), null)
                {
                    FromBroker = true,
                    WithChildren = true,
                    Url = "api/qaprocess/dropdown",
                    Priority = 13,
                    FriendlyName = "Grouped Screening Workflows",
                    GroupingId = Constants.Constants.CustomSyncActions.InitialSync
                };
                await _repoProvider.Insert(action4);

                var action5 = new SyncAction()
                {
                    FromBroker = true,
                    CustomSyncType = Constants.Constants.CustomSyncActions.GetConsultationBatches,
                    Priority = 12,
                    FriendlyName = "Grouped Screenings",
                    GroupingId = Constants.Constants.CustomSyncActions.InitialSync
                };
                await _repoProvider.Insert(action5);

                await _sync.SyncData(new List<SyncAction>() { action3, action4, action5 });
            }

            // Success is returned once every step above has finished without throwing, whichever
            // permission branches ran.
            return new SyncActionWithData() { Success = true };
        }
    }
}
