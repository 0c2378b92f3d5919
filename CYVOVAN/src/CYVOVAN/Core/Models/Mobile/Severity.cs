using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced severity level, ordered by SortOrder.
    /// </summary>
    public class Severity : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }

        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Nullable, so rows may lack an ordering value.
        /// </summary>
        public double? SortOrder { get; set; }

        public bool ServerCreated { get; set; }
    }
}
