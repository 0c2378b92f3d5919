/*
 * Ties an examination group to a consultation as a SQLite row. The changing user is kept as a Guid
 * in ChangedById, not in a ChangedBy column.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationExamination : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationExamination()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }

        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }

        public Guid ConsultationId { get; set; }

        public Guid ExaminationGroupId { get; set; }

        public bool ServerCreated { get; set; }
    }
}
