/*
 * Works out which patients take part in a group-session batch and whether each has a signature
 * recorded for it. Group-session question groups are found by taking property items that carry an
 * "isConsultationBatchId" setting and joining them to their questionnaire items.
 * GetParticipantsForBatch matches answers holding the batch id to those groups' group answers,
 * then follows them to consultations and patients. For each patient it calls CheckGroupSignature,
 * which uses GetGroupSessionQGA (and through it GetGroupIds) to find that patient's session group
 * answer. Every method only reads through the repository's SQLite connection and never writes.
 */
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap.Constants;
using Torretec.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DorveLor.Core.Helpers
{
    public static class GroupSessionHelper
    {
        /// <summary>
        /// Returns one group id per flagged property item that joins to a questionnaire item, so a
        /// group can appear more than once if it holds several flagged items; a property item with
        /// no matching item is dropped by the inner join.
        /// </summary>
        public static async Task<List<Guid>> GetGroupIds(IRepoService<SQLiteAsyncConnection> _repo)
        {

            //this gets the Id's of each of the three question groups involved in group sessions
            var questionnaireItemPropertyItems = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireItemPropertyItem>(null);

            //and the one propertyitem with the batch id
            var qipi = questionnaireItemPropertyItems
                 .Where(d => d.QuestionnaireItemPropertyItemSettings.Any(c => c.Name == "isConsultationBatchId")).ToList();

            // The whole item table is loaded and joined in memory, not filtered in the query.
            var qis = await _repo.Database.Table<QuestionnaireItem>().ToListAsync();

            var groupIds = qipi.Join(qis,
                                        q => q.QuestionnaireItemId,
                                        d => d.Id,
                                        (q, d) => d.QuestionnaireGroupId).ToList();
            return groupIds;
        }

        /// <summary>
        /// Finds the group answer for one consultation that both belongs to a group-session group
        /// and has an answer carrying the given batch id.
        /// </summary>
        public static async Task<QuestionnaireGroupAnswer> GetGroupSessionQGA(IRepoService<SQLiteAsyncConnection> _repo, Guid consultationId, Guid? consultationBatchId)
        {
            var groupIds = await GetGroupIds(_repo);
            // This matches answers from any questionnaire, so the consultation and group filters
            // below are what narrow it to the session.
            var answersWithThisBatchId = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>()
                                        .Where(d => d.GuidValue == consultationBatchId).ToListAsync();

            var questionnaireAnswersIds = answersWithThisBatchId.Select(d => d.QuestionnaireGroupAnswerId).Distinct().ToList();

            //this is the questionnaireGroupAnswerId for the group session (or it should be!)
            var qgaIds = (await _repo.Database.Table<QuestionnaireGroupAnswer>()
                                        .Where(d => consultationId == d.ConsultationId
                                                    && questionnaireAnswersIds.Contains(d.Id)).ToListAsync())
                                        .Where(h => h.QuestionnaireGroupId != null
                                           && groupIds.Contains(h.QuestionnaireGroupId.Value)).FirstOrDefault();

            // Null when nothing matches; if several match, the first row the query returns is
            // used.
            return qgaIds;
        }

        /// <summary>
        /// Repeats the group-id lookup of GetGroupIds inline, then goes from batch id to group
        /// answers, consultations and patients, sorted by last name and then first name.
        /// </summary>
        public static async Task<List<VMPatient>> GetParticipantsForBatch(IRepoService<SQLiteAsyncConnection> _repo, Guid? consultationBatchId)
        {
            try
            {
                //this is to store the qga for each person
                List<Tuple<Guid, Guid?, Guid?>> qgaConsultationPatientMappings = new List<Tuple<Guid, Guid?, Guid?>>();

                //this gets the Id's of each of the three question groups involved in group sessions
                var questionnaireItemPropertyItems = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireItemPropertyItem>(null);

                //and the one propertyitem with the batch id
                var qipi = questionnaireItemPropertyItems
                     .Where(d => d.QuestionnaireItemPropertyItemSettings.Any(c => c.Name == "isConsultationBatchId")).ToList();

                var qis = await _repo.Database.Table<QuestionnaireItem>().ToListAsync();

                var groupIds = qipi.Join(qis,
                                            q => q.QuestionnaireItemId,
                                            d => d.Id,
                                            (q, d) => d.QuestionnaireGroupId).ToList();


                #region collect all the questionnaires that contain the group sessions

                // All group answers are read and filtered in memory against the group ids.
                var questionnaireGroupAnswers = await _repo.Database.Table<QuestionnaireGroupAnswer>().ToListAsync();
                var gga = questionnaireGroupAnswers
                    .Where(k => k.QuestionnaireGroupId.HasValue
                      && groupIds.Contains(k.QuestionnaireGroupId.Value)).ToList();

                var qgaids = gga.Select(a => a.Id).ToList();
                #endregion

                // Only answers to the property items listed in GroupSessionQIPI_Ids are
                // considered, so a batch id stored under any other property item does not make a
                // patient a participant.
                var allAnswers = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>()
                    .Where(m => Constants.SYROVANGroupSessions.GroupSessionQIPI_Ids.Contains(m.QuestionnaireItemPropertyItemId)
                        && qgaids.Contains(m.QuestionnaireGroupAnswerId)).ToListAsync();

                //this is all question group answer id where the batchid is found
                List<Guid> answersForThisBatch = new List<Guid>();

                // A group answer id is added once per matching answer, so duplicates are possible;
                // they only feed the Contains check below.
                foreach (var a in allAnswers)
                {
                    if (a.GuidValue ==
                        consultationBatchId)
                    {
                        answersForThisBatch.Add(a.QuestionnaireGroupAnswerId);
                    }
                }

                //this is all the consultation id's that match the batch id
                var consIds = gga.Where(s => answersForThisBatch.Contains(s.Id)).Select(s => s.ConsultationId).ToList();

                //then all the people
                var cons = await _repo.Database.Table<Consultation>().Where(k => consIds.Contains(k.Id)).ToListAsync();
                // Deferred query, evaluated when the patient query is built from it.
                var patientIds = cons.Select(d => d.PatientId);

                //then the person objects
                var patients = (await _repo.Database.Table<Patient>().Where(s => patientIds.Contains(s.Id)).ToListAsync())
                                .Select(pt => new VMPatient()
                                {
                                    Id = pt.Id,
                                    Dob = pt.DOB,
                                    FirstName = pt.FirstName,
                                    LastName = pt.LastName,
                                    IdentificationNo = pt.IdentificationNo,
                                    PublicIdentifier = pt.PublicIdentifier,
                                    Email = pt.Email
                                }).ToList()
                                .OrderBy(a => a.LastName)
                                .ThenBy(d => d.FirstName);

                // Signatures are checked one at a time in the sorted order, so the returned list
                // keeps the last-name/first-name ordering.
                List<VMPatient> vmPatients = new List<VMPatient>();

                foreach (var p in patients)
                {
                    var checkedSignature = await CheckGroupSignature(_repo, p, consultationBatchId);
                    vmPatients.Add(checkedSignature);
                }

                return vmPatients;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Debugger.Break();
            }

            // Reached only after an exception, so callers get an empty list rather than an error.
            return new List<VMPatient>();
        }


        /// <summary>
        /// Sets GroupSessionSignatureLoaded on the passed patient and returns that same object. It
        /// uses the patient's most recent consultation with WorkFlowId 0. With no such
        /// consultation, the default Guid is passed on and no group answer is found, so the flag
        /// becomes false.
        /// </summary>
        public static async Task<VMPatient> CheckGroupSignature(IRepoService<SQLiteAsyncConnection> _repo,
            VMPatient patient,
            Guid? consultationBatchId)
        {
            //find a consultationId for this person
            var consIds = (await _repo.Database.Table<Consultation>().Where(k => 
                k.PatientId == patient.Id && k.WorkFlowId == 0).ToListAsync())
                                        .OrderByDescending(c => c.ConsultationDate)
                                        .Select(d => d.Id)
                                        .FirstOrDefault();

            //use that to find the group session qga
            var qgaIds = await GetGroupSessionQGA(_repo, consIds, consultationBatchId);

            // Without a session group answer, the flag is forced to false.
            if (qgaIds != null)
            {
                var sessionAnswer = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>()
                                                .Where(d => d.QuestionnaireGroupAnswerId == qgaIds.Id
                                                && d.GuidValue == consultationBatchId)
                                                .FirstOrDefaultAsync();

                // If the group answer has no answer holding the batch id, the flag keeps whatever
                // value the patient already had.
                if (sessionAnswer != null)
                {
                    // sessionIds maps the property item that held the batch id (Item2) to its
                    // signature property item (Item3). If no tuple matches, the default value is
                    // used and the lookup below finds nothing.
                    var signature = Constants.SYROVANGroupSessions.sessionIds.Where(d => d.Item2 == sessionAnswer.QuestionnaireItemPropertyItemId)
                                                                            .Select(d => d.Item3).FirstOrDefault();
                    var cur = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>()
                        .Where(d => d.QuestionnaireItemPropertyItemId == signature
                        && !string.IsNullOrEmpty(d.StringValue)
                        && d.QuestionnaireGroupAnswerId == qgaIds.Id).FirstOrDefaultAsync();
                    // The flag is true only when the signature answer in the same group answer has
                    // a non-empty StringValue.
                    if (cur != null)
                    {
                        patient.GroupSessionSignatureLoaded = true;

                    }
                    else
                        patient.GroupSessionSignatureLoaded = false;
                }
            }
            else
                patient.GroupSessionSignatureLoaded = false;

            return patient;
        }


    }
}
