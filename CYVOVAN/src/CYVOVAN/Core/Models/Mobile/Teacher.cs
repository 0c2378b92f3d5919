/*
 * Stores one teacher as a SQLite row keyed by a Guid, with a school id, a text copy of the school
 * name and an email-verified flag.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Teacher : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }

        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }

        public Guid? SchoolId { get; set; }
        /// <summary>
        /// Nullable, so verification can be true, false or unknown.
        /// </summary>
        public bool? EmailVerified { get; set; }
        /// <summary>
        /// A stored copy; nothing here keeps it in step with SchoolId.
        /// </summary>
        public string SchoolName { get; set; }

        public bool ServerCreated { get; set; }
    }
}
