/*
 * Ties an examination group to a consultation and, optionally, to a party. ConsultationId is
 * nullable here, so a row can exist without a consultation, unlike in ConsultationExamination.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationExaminationItem : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationExaminationItem()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid? ConsultationId { get; set; }

        public Guid ExaminationGroupId { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }
        public Guid? PartyId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
