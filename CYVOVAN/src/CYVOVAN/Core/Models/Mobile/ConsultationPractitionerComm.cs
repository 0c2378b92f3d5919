/*
 * Stores a titled communication for a consultation and party, with an optional expiry and active
 * flag. Every column except Id, Status and ServerCreated is nullable, so a row can be saved while
 * the others are still unknown.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationPractitionerComm : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationPractitionerComm()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public Guid? ChangedBy { get; set; }
        public DateTime? Datestamp { get; set; }
        public byte Status { get; set; }
        public Guid? ConsultationId { get; set; }
        public string Title { get; set; }
        public DateTime? ExpiresOn { get; set; }
        public bool? Active { get; set; }
        public Guid? PartyId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
