/*
 * Holds one document attached to a consultation referral, found by ConsultationReferralId, with
 * its document type id and the document itself kept in a string column.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationReferralDocument : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationReferralDocument()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid ConsultationReferralId { get; set; }

        public Guid DocumentTypeId { get; set; }

        public string Document { get; set; }

        public byte Status { get; set; }
        public DateTime DateStamp { get; set; }
        public Guid ChangedBy { get; set; }
        public bool ServerCreated { get; set; }
    }
}
