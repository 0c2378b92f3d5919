/*
 * Builds the local SQLite schema at start-up and then clears busy flags left on sync actions. Run
 * resolves the shared SQLiteAsyncConnection from the FreshMvvm container and turns on write-ahead
 * logging. It then awaits CreateTablesAsync in batches of up to five types, because the library's
 * generic overloads take at most five type parameters. Once the SyncAction table is sure to exist,
 * it rewrites every busy SyncAction row as not busy. Parameter and Result exist to satisfy
 * IStrategy; Run neither reads nor sets them.
 */
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces.Strategy;
using Repository.Models;
using Repository.Models.BackendModels;
using Repository.Models.DbModels;
using Repository.Models.DbModels.Ext;
using SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace DorveLor.Bootstrap
{
	// Implementation of the Strategy interface
	public class SetupDatabase : IStrategy
	{
		public object Parameter { get; set; }
		public object Result { get; private set; }

		// implementation of the Run method
		// declared by the Strategy interface
		public async Task Run(bool backgroundInit = false)
		{
			try
			{
				// The connection must already be registered in the container before Run is called,
				// or the call to Resolve fails.
				var db = FreshIOC.Container.Resolve<SQLiteAsyncConnection>();
				// WAL mode is a setting of the database file, and it is set before any table work
				// so that every later write uses it. With WAL, readers can keep going while a
				// writer commits.
				await db.EnableWriteAheadLoggingAsync().ConfigureAwait(false);


				// sqlite-net creates each table only if it is missing and adds any new mapped
				// columns to tables that already exist. Because of this, calling Run again on an
				// existing database keeps the stored rows. Each batch is awaited before the next
				// one starts, so the batches run one after another.
				await db.CreateTablesAsync<
					Torretec.Common.Models.User,
					Person,
					DBUser,
					ExcludedObjectModel,
					ScheduledBooking>();

				await db.CreateTablesAsync<
					VMNotification,
					Denomination,
					ConsultationDiagnosis,
					PatientBanners,
                    QuestionnaireLookupValueParents>();

				await db.CreateTablesAsync<
					ChatMessage,
					ConsultationTypeWorkflow,
					Workflow,
                    CYVOVAN.Core.Models.Mobile.App>();

				await db.CreateTablesAsync<
					NextOfKin,
					CYVOVAN.Core.Models.Mobile.PermissionWithRights,
					RoleQuestionnaireGroup,
					AppConsultationType,
					RoleConsultationType>();

				// This batch creates the SyncAction table. The cleanup at the end of Run queries
				// that table, so the cleanup must stay after this call.
				await db.CreateTablesAsync<
					Torretec.Common.Sync.SyncAction,
					ConsultationTypeWorkflowAvailability,
					RoleConsultationTypeWorkflow>();

				await db.CreateTablesAsync<
					FollowUpType,
					ConsultationThread,
					UserAvailabilityHistory,
					ConsultationPractitionerComm>();

				await db.CreateTablesAsync<
					Consultation,
					PatientFamily,
					ConsultationFollowUp,
					ConsultationReferral,
					ConsultationSymptom>();

				await db.CreateTablesAsync<
					ConsultationTreatment,
					Organisation,
					Patient,
					PersonVoucher,
					ConsultationTypeQuestionnaireGroup>();

				await db.CreateTablesAsync<
					DigitalCabinet,
					DigitalCabinetDocument,
					WoundcareStockItem,
					ConsultationTypePaymentMethod>();

				await db.CreateTablesAsync<
					PeachPayment,
					PeachUserRegistration,
					Vital,
					PartyApp,
					MedicineCategory>();

				await db.CreateTablesAsync<
					CabinetFile,
					AddressType,
					Address,
					ContactDetail,
					OrgUserRole>();

				await db.CreateTablesAsync<
					QuestionnaireCategory,
					ConsultationTypeQuestionnaireCategory,
					QuestionnaireDependant,
					QuestionnaireGroup,
					QuestionnaireGroupAnswer>();

				await db.CreateTablesAsync<
					QuestionnaireItem,
					QuestionnaireItemPropertyItem,
					QuestionnaireItemPropertyItemAnswer,
					QuestionnaireItemPropertyItemSetting,
					QuestionnaireLookupGroup>();

				await db.CreateTablesAsync<
					QuestionnaireLookupType,
					QuestionnaireLookupValue,
					QuestionnaireQuestion,
					QuestionnaireQuestionPropertyItem,
					ConsultationType>();

				await db.CreateTablesAsync<
					UserPermission,
					WoundcareAssessment,
					WoundcareCategory,
					WoundcareLocation,
					Medicine>();

                await db.CreateTablesAsync<
                    WoundcareProgres,
                    WoundcareSalesTerritory,
                    WoundcareSubType,
                    WoundcareType,
                    WoundcareWound>();

                await db.CreateTablesAsync<
                    WoundcareWoundProgres,
                    LookupValue,
                    ApplicationObjectExtendedSetting,
                    PatientMedicalAid,
                    QuestionnaireGroupAction>();

                await db.CreateTablesAsync<
                    WoundcareStockItemNomination,
                    WoundcareWoundStockOrder,
                    WoundcareWoundStockOrderItem,
                    Facility,
                    ConsultationTypeGeoLocation>();

                await db.CreateTablesAsync<
                    AppQuestionnaireGroup,
                    AppQuestionnaireCategory,
                    FacilityProject,
                    FacilityDetail>();

                await db.CreateTablesAsync<
                    ConsultationBatch,
                    ConsultationBatchType,
                    ConsultationBatchTypeQuestionnaireCategory,
                    ConsultationBatchTypeQuestionnaireGroup>();

                await db.CreateTablesAsync<
                    RoleConsultationBatchType,
                    AppConsultationBatchType>();

                await db.CreateTablesAsync<
                    QAProcess,
                    ConsultationBatchTypeQAProcessBatchWorkflow,
                    ConsultationBatchTypeQAProcess,
                    WorkflowPreRequisite>();

                // These two types come from a page-model namespace, but they are mapped to tables
                // in the same way as the data models.
                await db.CreateTablesAsync<
                    Core.PageModels.Appointment.BookingTimeSlot,
                    Core.PageModels.Appointment.UserAvailability,
                    ProjectSetting,
                    ProjectSettingDocument>();

                // Any SyncAction still marked IsBusy would look as if it were still in progress.
                // Every such row is loaded here so that its flag can be cleared before syncing
                // starts.
                var downloading = await db.Table<Torretec.Common.Sync.SyncAction>().Where(o => o.IsBusy).ToListAsync();
				foreach (var download in downloading)
				{
					download.IsBusy = false;
					// InsertOrReplace writes the row back by its primary key. Each reset is
					// awaited in turn, so with no busy rows the loop does nothing.
					await db.InsertOrReplaceAsync(download);
				}				
			}
			catch (System.Exception e)
			{
				// A failure in table creation or in the reset does not stay here; it is passed on
				// to whoever awaited Run.
				throw e;
			}
		}
	}
}
