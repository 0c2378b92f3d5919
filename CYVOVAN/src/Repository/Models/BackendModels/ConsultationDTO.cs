/*
 * Plain data holder for one consultation, with no logic beyond a parameterless constructor. Ids,
 * status, timestamps and workflow are always present, while practitioner, practice, sick-letter,
 * referral and project fields are nullable and may simply be absent.
 */
using System;
using CYVOVAN.Core.Models.Mobile;

namespace Repository.Models.BackendModels
{
    public class ConsultationDTO
    {
        public ConsultationDTO()
        {
        }

        public Guid Id { get; set; }
        public Guid PatientId { get; set; }
        public Guid? PractitionerId { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }
        public DateTime ConsultationDate { get; set; }
        public int WorkFlowId { get; set; }
        public Guid? PracticeId { get; set; }

        /// <summary>
        /// Each nullable flag is paired with its own free-text description, and the sick-letter
        /// flag also has an optional From–To range below.
        /// </summary>
        public bool? SickLetter { get; set; }
        public string SickLetterDescription { get; set; }
        public bool? Referral { get; set; }
        public string ReferralDescription { get; set; }

        public DateTime? SickLetterFrom { get; set; }
        public DateTime? SickLetterTo { get; set; }
        public string Audit { get; set; }
        public int HealthRating { get; set; }
        public int? MobileAppProjectId { get; set; }

        public string DiagnosisName { get; set; }
        
        /// <summary>
        /// This uses the mobile core ConsultationSymptom type, not the ConsultationSymptomDTO in
        /// this namespace.
        /// </summary>
        public ConsultationSymptom ConsultationSymptom { get; set; }
    }
}
