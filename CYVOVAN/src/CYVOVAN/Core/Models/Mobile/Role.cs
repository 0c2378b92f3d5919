/*
 * Stores one role as a SQLite row keyed by a Guid, with a name, a normalized name, a description
 * and a concurrency stamp.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Role : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable, so a role may belong to no organisation.
        /// </summary>
        public Guid? OrganisationId { get; set; }
        public string ConcurrencyStamp { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A separate column; nothing in this class keeps it in step with Name.
        /// </summary>
        public string NormalizedName { get; set; }
        public string Description { get; set; }
        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }

        public bool ServerCreated { get; set; }


    }
}
