/*
 * Stores a follow-up planned from a consultation, keeping its type name as text beside the type
 * id.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationFollowUp : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationFollowUp()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid? ConsultationId { get; set; }
        public Guid? FollowUpTypeId { get; set; }

        public DateTime FollowUpDate { get; set; }

        /// <summary>
        /// Computed from FollowUpDate and ignored by SQLite, so it has no column. The pattern gives
        /// a two-digit day, the full month name in the current culture and a four-digit year.
        /// </summary>
        [SQLite.Ignore()]
        public string sFollowUpDate { get { return FollowUpDate.ToString("dd MMMM yyyy") ?? ""; } }

        public string Description { get; set; }
        public byte Status { get; set; }
        public DateTime DateStamp { get; set; }

        public string FollowUpTypeName { get; set; }
        public bool ServerCreated { get; set; }
    }
}
