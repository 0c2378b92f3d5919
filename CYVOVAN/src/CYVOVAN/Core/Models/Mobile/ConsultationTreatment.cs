/*
 * Records one treatment given in a consultation: its type and, optionally, the diagnosis it
 * treats, a medicine or an immunisation schedule, along with dosage, repeat count and quantity.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationTreatment : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationTreatment()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid ConsultationId { get; set; }

        public Guid TreatmentTypeId { get; set; }

        public Guid? ConsultationDiagnosisId { get; set; }
        public Guid? MedicineId { get; set; }
        public Guid? ImmunisationScheduleId { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Dosage is a nullable number and Denomination a Guid id, while DosageText and Quantity
        /// further down are free text stored alongside them.
        /// </summary>
        public double? Dosage { get; set; }
        public Guid? Denomination { get; set; }
        public string Other { get; set; }
        public int? Repeat { get; set; }
        public byte Status { get; set; }
        public DateTime DateStamp { get; set; }
        public Guid ChangedBy { get; set; }
        public string Quantity { get; set; }
        public string DosageText { get; set; }
        /// <summary>
        /// From here down, names and the chronic conditions, chronic medication and allergy texts
        /// are plain string columns stored in the row, beside the ids above.
        /// </summary>
        public string TreatmentTypeName { get; set; }
        public string MedicineName { get; set; }
        public string DiagnosisName { get; set; }
        public string ChronicConditions { get; set; }

        public string ChronicMedication { get; set; }

        public string Allergies { get; set; }

        public string ImmunisationScheduleName { get; set; }

        public string TreatmentName { get; set; }
        public bool? IsChronic { get; set; }
        public bool ServerCreated { get; set; }
    }
}
