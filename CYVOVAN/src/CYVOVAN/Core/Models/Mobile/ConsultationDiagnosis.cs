/*
 * Records one diagnosis in a consultation by ICD10CodeId, optionally with the examination type it
 * belongs to. The description and examination name are kept as plain text beside the ids, and
 * ChangedBy here is a Guid rather than a string.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationDiagnosis : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationDiagnosis()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid ConsultationId { get; set; }

        public Guid? ExaminationTypeId { get; set; }
        public Guid ICD10CodeId { get; set; }

        public byte Status { get; set; }
        public DateTime DateStamp { get; set; }
        public Guid ChangedBy { get; set; }
        public string Description { get; set; }
        public string ExaminationName { get; set; }
        public bool ServerCreated { get; set; }
    }
}
