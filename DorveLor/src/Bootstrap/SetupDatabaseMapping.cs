/*
 * Registers the hooks that the sync data provider uses for each model type. Download visitors
 * post-process records that arrive from the server. A dictionary maps each type's short name to
 * its CLR type. Custom-URL visitors choose the upload endpoint, and upload visitors prepare a
 * record before it is sent. Run itself only registers these callbacks; they run later, whenever
 * the provider syncs, and use the services that Run resolved at the start.
 */
using FreshMvvm;
using DorveLor.Providers.Interfaces;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.Models;
using Torretec.Interfaces;
using Torretec.Interfaces.Strategy;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DorveLor.Bootstrap
{
	// Implementation of the Strategy interface
	public class SetupDatabaseMapping : IStrategy
	{
		public object Parameter { get; set; }
		public object Result { get; private set; }

		// implementation of the Run method
		// declared by the Strategy interface
		public async Task Run(bool backgroundInit = false)
		{
			// All five services are resolved once here and captured by the lambdas below, so each
			// must be registered in the container before Run is called.
			var _sync = FreshIOC.Container.Resolve<ISyncDataProvider<Torretec.Common.Sync.SyncAction>>();
			var _repo = FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();
			var _webApi = FreshIOC.Container.Resolve<IWebApiComms>();
			var _cred = FreshIOC.Container.Resolve<Torretec.Interfaces.ICredentialService>();
			var _selectedUser = FreshIOC.Container.Resolve<ISelectedUser>();

			#region Download
			// When a Consultation is downloaded, its practitioner is fetched from the web API and
			// stored as a Person, but only if that practitioner is not already in the local Person
			// table. The record itself is returned unchanged.
			_sync.RegisterDownloadVisitor(typeof(Consultation).Name, async (o) =>
			{             
				var rec = (Consultation)o;
				// PractitionerId is a nullable Guid. Both null and Guid.Empty skip the lookup, so
				// the API is called only for a real id.
				if (rec.PractitionerId != null && rec.PractitionerId != System.Guid.Empty)
				{
				var practitioner = await _repo.Database.Table<Person>().Where(z => z.Id == rec.PractitionerId).FirstOrDefaultAsync();
				if (practitioner == null)
				{
					IApiResponse<Person> profileData = await _webApi.GetAsync<Person>("api/practitioner/" + rec.PractitionerId.ToString(), "", false);
					if (!string.IsNullOrEmpty(profileData.Data.Photo))
					{
						// The photo may arrive as a data URI; any prefix up to the first comma is
						// stripped, and a bare Base64 string has no comma, so it is kept whole.
						profileData.Data.Photo = profileData.Data.Photo.Substring(profileData.Data.Photo.IndexOf(',') + 1);
						// If the stripped text is not valid Base64, FromBase64String throws, and
						// the exception leaves the visitor before the practitioner is stored.
						byte[] document = System.Convert.FromBase64String(profileData.Data.Photo);

						var dep = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IFileProvider>();
						// The file name is the current user's id plus a new Guid. Each download
						// therefore gets its own file, and earlier photos are not overwritten.
						var path = await dep.SaveFileToAppFolder(document, $"{_cred.UserId}_{System.Guid.NewGuid()}");

						profileData.Data.ProfilePicSrc = path;
					}

					// ServerCreated is the flag that the Person URL visitor below checks. Setting
					// it means a later upload of this person goes to the update endpoint, not the
					// create endpoint.
					profileData.Data.ServerCreated = true;

					profileData.Data.IsPractitioner = true;
					practitioner = profileData.Data;

						await _repo.InsertOrUpdate(profileData.Data);
					}
				}
				return rec;
			});
			#endregion

			// Keys are Type.Name, the name without its namespace. A dictionary initializer throws
			// ArgumentException on a duplicate key, so two mapped types that share a short name
			// would make Run fail at this point.
			_sync.RegisterTypeMappings(
				new Dictionary<string, System.Type>()
				{
					{ typeof(Consultation).Name, typeof(Consultation) },
					{ typeof(VMNotification).Name, typeof(VMNotification) },
					{ typeof(DigitalCabinet).Name, typeof(DigitalCabinet) },
					{ typeof(DigitalCabinetDocument).Name, typeof(DigitalCabinetDocument) },
					{ typeof(Person).Name, typeof(Person) },
					{ typeof(NextOfKin).Name, typeof(NextOfKin) },
					{ typeof(PersonMedicalHistoryItem).Name, typeof(PersonMedicalHistoryItem) },
					{ typeof(PersonMedicalHistoryPropertyItem).Name, typeof(PersonMedicalHistoryPropertyItem) },
					{ typeof(Address).Name, typeof(Address) },
					{ typeof(ContactDetail).Name, typeof(ContactDetail) },
					{ typeof(MedicalAidScheme).Name, typeof(MedicalAidScheme) },
					{ typeof(MedicalAid).Name, typeof(MedicalAid) },
					{ typeof(PatientMedicalAidScheme).Name, typeof(PatientMedicalAidScheme) },
					{ typeof(FollowUpType).Name, typeof(FollowUpType) },
					{ typeof(Repository.Models.DbModels.Denomination).Name, typeof(Repository.Models.DbModels.Denomination) },
					{ typeof(PeachPayment).Name, typeof(PeachPayment) },
					{ typeof(PeachUserRegistration).Name, typeof(PeachUserRegistration) },
					{ typeof(ConsultationThread).Name, typeof(ConsultationThread) },
					{ typeof(UserAvailabilityHistory).Name, typeof(UserAvailabilityHistory) },
					{ typeof(ConsultationPractitionerComm).Name, typeof(ConsultationPractitionerComm) },
					{ typeof(PatientFamily).Name, typeof(PatientFamily) },
					{ typeof(ConsultationVital).Name, typeof(ConsultationVital) },
					{ typeof(Vital).Name, typeof(Vital) },
					{ typeof(ConsultationExaminationItem).Name, typeof(ConsultationExaminationItem) },
					{ typeof(ConsultationExaminationPropertyItem).Name, typeof(ConsultationExaminationPropertyItem) },
					{ typeof(ConsultationExaminationTypeItemValue).Name, typeof(ConsultationExaminationTypeItemValue) },
					{ typeof(PartyApp).Name, typeof(PartyApp) },
					{ typeof(Organisation).Name, typeof(Organisation) },
					{ typeof(Patient).Name, typeof(Patient) },
					{ typeof(Torretec.Common.Sync.SyncAction).Name, typeof(Torretec.Common.Sync.SyncAction) },
					{ typeof(QuestionnaireCategory).Name, typeof(QuestionnaireCategory) },
					{ typeof(ConsultationTypeQuestionnaireCategory).Name, typeof(ConsultationTypeQuestionnaireCategory) },
					{ typeof(QuestionnaireDependant).Name, typeof(QuestionnaireDependant) },
					{ typeof(QuestionnaireGroup).Name, typeof(QuestionnaireGroup) },
					{ typeof(QuestionnaireGroupAnswer).Name, typeof(QuestionnaireGroupAnswer) },
					{ typeof(QuestionnaireItem).Name, typeof(QuestionnaireItem) },
					{ typeof(QuestionnaireItemPropertyItem).Name, typeof(QuestionnaireItemPropertyItem) },
					{ typeof(QuestionnaireItemPropertyItemAnswer).Name, typeof(QuestionnaireItemPropertyItemAnswer) },
					{ typeof(QuestionnaireItemPropertyItemSetting).Name, typeof(QuestionnaireItemPropertyItemSetting) },
					{ typeof(QuestionnaireLookupGroup).Name, typeof(QuestionnaireLookupGroup) },
					{ typeof(QuestionnaireLookupType).Name, typeof(QuestionnaireLookupType) },
					{ typeof(QuestionnaireLookupValue).Name, typeof(QuestionnaireLookupValue) },
					{ typeof(QuestionnaireQuestion).Name, typeof(QuestionnaireQuestion) },
					{ typeof(QuestionnaireQuestionPropertyItem).Name, typeof(QuestionnaireQuestionPropertyItem) },
					{ typeof(ConsultationType).Name, typeof(ConsultationType) },
					{ typeof(WoundcareStockItem).Name, typeof(WoundcareStockItem) },
					{ typeof(ConsultationTypePaymentMethod).Name, typeof(ConsultationTypePaymentMethod) },
					{ typeof(Repository.Models.DbModels.PersonVoucher).Name, typeof(Repository.Models.DbModels.PersonVoucher) },
					{ typeof(Medicine).Name, typeof(Medicine) },
					{ typeof(MedicineCategory).Name, typeof(MedicineCategory) },
					{ typeof(ScheduledBooking).Name, typeof(ScheduledBooking) },
				});

			#region Uploads
			// A ConsultationThread that is not yet created on the server is uploaded to
			// createAndNotify. For threads the server already created, this visitor returns null.
			_sync.RegisterCustomUrlUploadVisitor(typeof(ConsultationThread).Name, async (o) =>
			{
				if (!o.ServerCreated)
					return "api/consultationThread/createAndNotify";
				else
					return null;
			});

			// A downloaded medical-history item is marked as server-created. If it has no
			// PersonId, it is assigned to the selected person. When no person is selected, so
			// SelectedPersonId is Guid.Empty, it falls back to the logged-in user's id.
			_sync.RegisterDownloadVisitor(typeof(CYVOVAN.Core.Models.Mobile.PersonMedicalHistoryItem).Name, async (o) =>
			{
				var doc = (CYVOVAN.Core.Models.Mobile.PersonMedicalHistoryItem)o;
				if (doc != null)
				{
					doc.ServerCreated = true;
					if (doc.PersonId == System.Guid.Empty)
						doc.PersonId = ((_selectedUser.SelectedPersonId == System.Guid.Empty) ? _cred.UserId : _selectedUser.SelectedPersonId);
				}

				return doc;
			});

			// Raw Data is used when present; otherwise the Base64 text in FileData is decoded. The
			// bytes are saved as "{Id}_{name}" with every slash and backslash removed, so a name
			// like "scans/a.pdf" becomes "{Id}_scansa.pdf". This keeps the file directly in the
			// app folder.
			_sync.RegisterDownloadVisitor(typeof(DigitalCabinetDocument).Name, async (o) =>
			{
				var doc = (DigitalCabinetDocument)o;
				if (doc != null)
				{
					try
					{
						byte[] document;
						if (doc.Data != null)
							document = doc.Data;
						else
							document = System.Convert.FromBase64String(doc.FileData);

						var dep = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IFileProvider>();
						// Putting the document Id in the file name keeps two documents that share
						// a DocumentName from overwriting each other.
						var path = await dep.SaveFileToAppFolder(document, $"{doc.Id}_{doc.DocumentName.Replace("/", "").Replace("\\", "")}");

						doc.FilePath = path;
						return doc;
					}
					catch (System.Exception e)
					{
						// The download fails, so a document without its file is not stored.
						throw;
					}
				}
				return doc;
			});

			// Before a DigitalCabinetDocument is uploaded, the local file at FilePath is read into
			// Data so that the bytes travel with the record. If the file lookup returns null, Data
			// keeps whatever value it had before.
			_sync.RegisterUploadVisitor(typeof(DigitalCabinetDocument).Name, async (o) =>
			{
				var doc = (DigitalCabinetDocument)o;
				if (doc != null)
				{
					if (doc.DocumentName.StartsWith("VoiceNote"))
					{
						try
						{
							var voiceNote = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(doc.FilePath);
							if (voiceNote != null)
							{
								using (var stream = await voiceNote.OpenAsync(PCLStorage.FileAccess.Read))
								using (var ms = new System.IO.MemoryStream())
								{
									// CopyTo reads the whole file into memory at once, so the size
									// of the upload is limited by the available memory.
									stream.CopyTo(ms);
									doc.Data = ms.ToArray();
								}
							}
						}
						catch { throw; }
					}
					else
					{
						try
						{
							var fileBlob = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(doc.FilePath);
							if (fileBlob != null)
							{
								using (var stream = await fileBlob.OpenAsync(PCLStorage.FileAccess.Read))
								using (var ms = new System.IO.MemoryStream())
								{
									stream.CopyTo(ms);
									doc.Data = ms.ToArray();
								}
							}
						}
						catch { throw; }
					}
				}

				// Ensure a Unstructured Document Category is assigned
				if (!doc.DocumentCategoryId.HasValue)
					doc.DocumentCategoryId = System.Guid.Parse("9C8177E5-6D59-4693-9DA2-A8A22ECA56DE");

				// The returned object is the same instance that was passed in, now holding the
				// file bytes and a category.
				return doc;
			});



			// A Person not yet created on the server goes to the create endpoint. Otherwise the
			// update URL is built from the person's Id, for example api/patient/update/{Id}.
			_sync.RegisterCustomUrlUploadVisitor(typeof(Person).Name, async (o) =>
			{
				if (!o.ServerCreated)
					return "api/patient/create";
				else
					return $"api/patient/update/{((Person)o).Id}";
			});

			// The Person upload visitor only casts the record and returns it, so people are sent
			// exactly as they are stored.
			_sync.RegisterUploadVisitor(typeof(Person).Name, async (o) =>
			{
				var p = (Person)o;				
				return p;
			});
			#endregion
		}
	}
}
