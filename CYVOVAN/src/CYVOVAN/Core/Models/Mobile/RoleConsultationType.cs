/*
 * Links a role to a consultation type as a SQLite row keyed by a Guid, holding the two ids and the
 * change columns.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class RoleConsultationType : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid RoleId { get; set; }
        public Guid ConsultationTypeId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
