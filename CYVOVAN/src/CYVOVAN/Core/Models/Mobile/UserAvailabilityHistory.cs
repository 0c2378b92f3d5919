using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced record of a user's availability at a point in time.
    /// </summary>
    public class UserAvailabilityHistory : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public DateTime Datestamp { get; set; }

        public Guid UserId { get; set; }

        /// <summary>
        /// An int, not a bool, so it can hold values beyond 0 and 1.
        /// </summary>
        public int Available { get; set; }

        public bool ServerCreated { get; set; }
    }
}
