/*
 * Records a symptom seen in a consultation, with comments and the symptom name as text. OnsetDate
 * is not nullable, so every row carries a date, while SymptomPeriod is an optional byte.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationSymptom : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationSymptom()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid ConsultationId { get; set; }

        public Guid SymptomId { get; set; }

        public DateTime OnsetDate { get; set; }

        public string Comments { get; set; }

        public byte Status { get; set; }
        public DateTime DateStamp { get; set; }
        public Guid ChangedBy { get; set; }
        public string SymptomName { get; set; }
        public byte? SymptomPeriod { get; set; }
        public bool ServerCreated { get; set; }
    }
}
