/*
 * Stores whether one examination type item was selected in a consultation, along with any remark
 * on it. Selected is nullable, so a row can hold neither true nor false.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationExaminationTypeItemValue : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationExaminationTypeItemValue()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid ConsultationId { get; set; }
        public Guid ExaminationTypeItemId { get; set; }
        public bool? Selected { get; set; }
        public string Remark { get; set; }
        public byte Status { get; set; }
        public DateTime DateStamp { get; set; }
        public Guid ChangedBy { get; set; }
        public bool ServerCreated { get; set; }
    }
}
