/*
 * Creates a patient from the current questionnaire group answer and links the answer to it.
 * GenerateNewPatient finds property items with a "PatientDetails" setting and joins them to the
 * answers by item id. It then copies non-empty values into a new Patient and saves it. After that
 * it stamps the patient id on the answer, queues a sync action, copies the answer's digital
 * cabinet rows onto the patient, starts a background sync and selects the new patient.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.FormBuilder.Interfaces;
using Newtonsoft.Json;
using Repository.Interfaces;
using Torretec.Common.Sync;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        public async Task<bool> GenerateNewPatient()
        {
            var CreatedPatientId = Guid.NewGuid();

            // Each pair holds the property item id and the setting value, which names the patient
            // field the item fills. An item with two such settings yields two pairs.
            var patientDetailQuestions = QuestionnaireGroup.QuestionnaireItems
                .SelectMany(qi => qi.QuestionnaireItemPropertyItems,
                    (qi, qipi) => new {qi, qipi}).SelectMany(a => a.qipi.QuestionnaireItemPropertyItemSettings.Where(o => o.Name == "PatientDetails"),
                    (a, sett) => new {a.qipi.Id, sett.Value}).ToList();

            // This is an inner join, so answers without a matching question, and questions without
            // an answer, drop out. CurrentItem must be a QuestionnaireGroupAnswer or the cast
            // throws.
            var patientDetailAnswers = ((QuestionnaireGroupAnswer) CurrentItem)
                .QuestionnaireItemPropertyItemAnswers.Join(
                    patientDetailQuestions,
                    patientDetailAnswer =>
                        patientDetailAnswer.QuestionnaireItemPropertyItemId,
                    patientDetailQuestion => patientDetailQuestion.Id,
                    (patientDetailAnswer, patientDetailQuestion) =>
                        new {Question = patientDetailQuestion.Value,
                            Answer = patientDetailAnswer.StringValue}).ToList();

            // If the Facility table is empty, FirstOrDefaultAsync returns null and reading Id
            // throws before anything is saved.
            var defaultPracticeId = (await _repo.Database.Table<Facility>().FirstOrDefaultAsync()).Id;
            
            var patientToBeSaved = new Patient()
            {
                Id = CreatedPatientId,
                ChangedBy = _cred.UserId,
                Status = 1,
                Datestamp = DateTime.Now,
                ProjectId = App.SelectedProjectId,
                AppId = App.SelectedProjectId,
                ProfileUsedToDownload = _cred.UserId,
                DefaultPracticeId = defaultPracticeId
            };

            foreach (var patientDetailAnswer in patientDetailAnswers)
            {
                // Empty answers are skipped, leaving that patient field unset instead of blank.
                if (string.IsNullOrEmpty(patientDetailAnswer.Answer))
                {
                    continue;
                }

                // Other setting values are ignored. If two answers name the same field, the later
                // one in join order wins.
                switch (patientDetailAnswer.Question)
                {
                    case "FirstName":
                        patientToBeSaved.FirstName = patientDetailAnswer.Answer;
                        break;
                    case "LastName":
                        patientToBeSaved.LastName = patientDetailAnswer.Answer;
                        break;
                    case "PublicIdentifier":
                        patientToBeSaved.PublicIdentifier = patientDetailAnswer.Answer;
                        break;
                }
            }
            
            await _repo.InsertOrUpdate(patientToBeSaved);

            ((QuestionnaireGroupAnswer) CurrentItem).PartyId = CreatedPatientId;

            await _repo.InsertOrUpdate(CurrentItem, false);

            // ExtraData holds a three-slot tuple with the answer id in the middle slot, while
            // AffectedId is the group id.
            await _repo.Insert(new SyncAction(typeof(QuestionnaireGroupAnswer))
            {
                AffectedId = QuestionnaireGroupId,
                ExtraData = JsonConvert.SerializeObject(new Tuple<Guid?, Guid?, Guid?>(null, ((QuestionnaireGroupAnswer) CurrentItem).Id, null)),
                FromBroker = false
            }, false);

            // Matching rows are copied, not moved: the originals stay, and each copy gets a new id
            // pointing at the patient with table name "Patient".
            var existingDigitalCabinets = await _repo.Database.Table<DigitalCabinet>()
                .Where(o => o.ReferenceId == ((QuestionnaireGroupAnswer) CurrentItem).Id)
                .ToListAsync();

            foreach (var existingDigitalCabinet in existingDigitalCabinets)
            {
                var newDigitalCabinet = new DigitalCabinet
                {
                    Id = Guid.NewGuid(),
                    ReferenceId = CreatedPatientId,
                    ReferenceTableName = "Patient",
                    DateStamp = DateTime.Now,
                    DigitalCabinetDocumentId = existingDigitalCabinet.DigitalCabinetDocumentId,
                    DocumentName = existingDigitalCabinet.DocumentName,
                    Description = existingDigitalCabinet.Description,
                    Status = 1
                };

                await _repo.InsertOrUpdate(newDigitalCabinet);
            }

            _repo.TriggerBackgroundSync();

            _patientCreds.SelectedPatientId = CreatedPatientId;
            // The result is true whenever the method finishes; failures surface only as
            // exceptions.
            return true;
        }
    }
}
