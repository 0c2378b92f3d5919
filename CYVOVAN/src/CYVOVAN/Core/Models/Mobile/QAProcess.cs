/*
 * Stores one named and described QA process as a SQLite row keyed by a Guid, carrying an
 * OrganisationId Guid and the usual Status, Datestamp and ChangedBy columns.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QAProcess : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        /// <summary>
        /// Text rather than a Guid here, so an id must be written and compared as a string.
        /// </summary>
        public string ChangedBy { get; set; }
        public Guid OrganisationId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public bool ServerCreated { get; set; }
    }
}
