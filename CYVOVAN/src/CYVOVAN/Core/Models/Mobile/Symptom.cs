using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced symptom record with a name.
    /// </summary>
    public class Symptom : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public byte Status { get; set; }

        /// <summary>
        /// Spelt DateStamp here, while many tables use Datestamp.
        /// </summary>
        public DateTime DateStamp { get; set; }

        public bool ServerCreated { get; set; }
    }
}
