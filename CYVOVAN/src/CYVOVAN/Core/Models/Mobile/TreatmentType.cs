using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced treatment type, ordered by Sequence.
    /// </summary>
    public class TreatmentType : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Nullable ordering value.
        /// </summary>
        public double? Sequence { get; set; }

        public byte Status { get; set; }

        public DateTime DateStamp { get; set; }

        public bool ServerCreated { get; set; }
    }
}
