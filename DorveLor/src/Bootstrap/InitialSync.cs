/*
 * Queues the sync actions that a fresh sign-in needs and clears the local tables those downloads
 * will refill. Run resolves the repository, sync provider and credentials from the container and
 * calls ClearData first. That removes earlier InitialSync-grouped actions and the permission,
 * batch-type, QA and workflow rows. Run then inserts actions for lookups, address types, config,
 * consultation types, questionnaires and their lookup groups, skipping facilities in the Ford
 * environment. Unless configOnly is set, it then queues either the patient's own data or the
 * service provider's person details, keyed by the signed-in user id.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.Repo;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using DorveLor.Bootstrap.Constants;
using SQLite;
using Xamarin.Essentials;

namespace DorveLor.Bootstrap
{
	public class InitialSync
	{
		public static bool UserRegistered { get; set; }

		/// <summary>
		/// Performs the initial sync operations
		/// </summary>
		/// <returns></returns>
		public async Task Run(bool configOnly = false)
		{
			var repoProvider = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IRepoService<SQLiteAsyncConnection>>();
			var sync = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>();
			var creds = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<ICredentialService>();
			// Clearing must come before inserting: ClearData deletes every action in the
			// InitialSync group, so a second run replaces the grouped actions instead of stacking
			// copies.
			await ClearData(repoProvider);

			if (!Constants.Constants.CurrentAppConfigEnvironment.IsFord)
				await repoProvider.Insert(new SyncAction(typeof(Facility),
					Constants.Constants.CustomSyncActions.Facilities)
				{
					Priority = 9,
					FriendlyName="Facilities",
					GroupingId = Constants.Constants.CustomSyncActions.InitialSync,
				});

			await repoProvider.Insert(new SyncAction(typeof(LookupValue))
			{
				Priority=3,
				FriendlyName="Lookups",
				GroupingId = Constants.Constants.CustomSyncActions.InitialSync
			});

			// This action and the patient-consultations action below carry no GroupingId, so
			// ClearData does not remove earlier copies of them.
			await repoProvider.Insert(new SyncAction(typeof(AddressType))
			{
				Priority = 5
			});
			// Built from explicit fields rather than the type constructor, because it is fetched
			// from the broker and handled by the UserConfig custom sync type.
			await repoProvider.Insert(new SyncAction()
			{
				FromBroker = true,
				MobileDbType = "Config",
				CustomSyncType = "UserConfig",
				Url = "api/config",
				Type = typeof(Config).AssemblyQualifiedName,
				CustomProgressCount = 2,
				Priority = 6,
				FriendlyName = "Config",
				GroupingId = Constants.Constants.CustomSyncActions.InitialSync,
			});

			await repoProvider.Insert(new SyncAction()
			{
				FromBroker = true,
				MobileDbType = "ConsultationType",
				// Its app links, questionnaire categories and workflows build the consultation menu.
				WithChildren = true,
				Url = "api/consultationType/availableConsultationTypes",
				Type = typeof(ConsultationType).AssemblyQualifiedName,
				Priority = 7,
				FriendlyName = "Consultation Types",
				GroupingId = Constants.Constants.CustomSyncActions.InitialSync
			});

			// Uses the type constructor but overrides Url so the request asks for all categories
			// with includeAll=true.
			await repoProvider.Insert(new SyncAction(typeof(QuestionnaireCategory))
			{
				WithChildren = true,
				Url = "api/QuestionnaireCategory?includeAll=true",
				CustomProgressCount = 6,
				Priority = 8,
				FriendlyName="Questionnaires",
				GroupingId=Constants.Constants.CustomSyncActions.InitialSync
			});
			await repoProvider.Insert(new SyncAction(typeof(QuestionnaireLookupGroup))
			{
				// Run by the "QuestionnaireLookupGroup" download, which stores the groups with their values.
				CustomSyncType = "QuestionnaireLookupGroup",
				WithChildren = true,
				Url = "api/QuestionnaireCategory/lookups",
				CustomProgressCount = 2,
				Priority=9,
				FriendlyName="Questionnaire Metadata",
				GroupingId=Constants.Constants.CustomSyncActions.InitialSync
			});

			// Set before the user-specific actions are queued, and set even when configOnly is
			// true.
			sync.SkipBackground = true;

			// With configOnly the user-specific actions are left out, so only configuration and
			// reference data are queued.
			if (!configOnly)
			{
				// When SetupBuildConfig has set IsServiceProvider to true, this takes the else
				// branch and queues only the SPPerson action.
				if (!Constants.Constants.CurrentAppConfigEnvironment.IsServiceProvider)
				{
					await repoProvider.Insert(new SyncAction()
					{
						FromBroker = true,
						MobileDbType = Constants.Constants.CustomSyncActions.AllPatientConsultationsPatientsApp,
						CustomSyncType = Constants.Constants.CustomSyncActions.AllPatientConsultationsPatientsApp,
						AffectedId = creds.UserId
					});
					await repoProvider.Insert(new SyncAction()
					{
						FromBroker = true,
						CustomSyncType = Constants.Constants.CustomSyncActions.Patient,
						AffectedId = creds.UserId,
						Priority = 2,
						GroupingId = Constants.Constants.CustomSyncActions.InitialSync
					});
				}
				else
				{
					// Service provider Details
					await repoProvider.Insert(new SyncAction()
					{
						FromBroker = true,
						CustomSyncType = Constants.Constants.CustomSyncActions.SPPerson,
						AffectedId = creds.UserId,
						Priority = 2,
						FriendlyName = "User Details",
						GroupingId = Constants.Constants.CustomSyncActions.InitialSync,
					});
				}
			}
		}

		/// <summary>
		/// Turns off the EnableLocalApi preference, deletes stored InitialSync-grouped actions one
		/// by one, then empties the permission, batch-type, QA-process and workflow-prerequisite
		/// tables so the queued downloads repopulate them without stale rows.
		/// </summary>
		private async Task ClearData(IRepoService<SQLiteAsyncConnection> repo)
		{
			Preferences.Set("EnableLocalApi", false);

			// Only actions tagged InitialSync are removed; actions from other groups stay queued.
			var exist = await repo.Database.Table<SyncAction>().Where(o => o.GroupingId == Constants.Constants.CustomSyncActions.InitialSync).ToListAsync();
			foreach (var e in exist)
				await repo.Database.DeleteAsync(e);

			await repo.Database.DeleteAllAsync<UserPermission>();
			await repo.Database.DeleteAllAsync<ConsultationBatchTypeQuestionnaireCategory>();
			await repo.Database.DeleteAllAsync<ConsultationBatchTypeQuestionnaireGroup>();
			await repo.Database.DeleteAllAsync<RoleConsultationBatchType>();
			await repo.Database.DeleteAllAsync<AppConsultationBatchType>();
			await repo.Database.DeleteAllAsync<QAProcess>();
			await repo.Database.DeleteAllAsync<ConsultationBatchTypeQAProcessBatchWorkflow>();
			await repo.Database.DeleteAllAsync<ConsultationBatchTypeQAProcess>();
			await repo.Database.DeleteAllAsync<WorkflowPreRequisite>();
			// Woundcare tables are cleared only for the Pelvalio environment.
			if (Constants.Constants.CurrentAppConfigEnvironment.IsPelvalio)
            {
				await repo.Database.DeleteAllAsync<WoundcareCategory>();
				await repo.Database.DeleteAllAsync<WoundcareSalesTerritory>();
				await repo.Database.DeleteAllAsync<WoundcareSubType>();
				await repo.Database.DeleteAllAsync<WoundcareType>();
				await repo.Database.DeleteAllAsync<WoundcareLocation>();
			}
		}
	}
}
