using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Local copy of a server-synced record. SQLite-net stores each public property as a column,
    /// keyed by the Guid Id.
    /// </summary>
    public class PredictiveTextGroup : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// Display name for the group. Items point back to it through PredictiveTextGroupId.
        /// </summary>
        public string Name { get; set; }

        public byte Status { get; set; }

        public bool ServerCreated { get; set; }

    }
}
