/*
 * Local SQLite row holding a named audit trail comment with free-text Comments.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class AuditTrailComment : IGuidPrimaryKey, ISyncTable
    {
        public AuditTrailComment()
        {
        }

        [PrimaryKey] public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ChangedBy is a string, and Datestamp and Status are nullable, unlike several of the
        /// other tables.
        /// </summary>
        public string ChangedBy { get; set; }
        public DateTime? Datestamp { get; set; }
        public byte? Status { get; set; }
        public string Comments { get; set; }
        public bool ServerCreated { get; set; }
    }
}
