/*
 * Stores one referral made from a consultation: its type, the party referred to and a note. It has
 * a ReferralStatus byte separate from the row's Status, and the referral, target and status names
 * are kept as text beside their ids.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationReferral : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationReferral()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid ConsultationId { get; set; }

        public Guid ReferralTypeId { get; set; }

        public string Note { get; set; }
        public Guid ReferToNameId { get; set; }
        public byte ReferralStatus { get; set; }
        public byte Status { get; set; }
        public DateTime DateStamp { get; set; }
        public Guid ChangedBy { get; set; }
        public string ReferralName { get; set; }
        public string ReferToName { get; set; }
        public string ReferralStatusName { get; set; }
        public bool ServerCreated { get; set; }
    }
}
