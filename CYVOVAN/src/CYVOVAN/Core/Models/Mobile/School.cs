using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced school record, holding only the sync columns.
    /// </summary>
    public class School : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }

        public DateTime Datestamp { get; set; }

        /// <summary>
        /// Named ChangedById here, not ChangedBy.
        /// </summary>
        public Guid ChangedById { get; set; }

        public bool ServerCreated { get; set; }
    }
}
