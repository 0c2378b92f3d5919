/*
 * Stores one woundcare location as a SQLite row keyed by a Guid, with a name and its waypoints.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class WoundcareLocation : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Waypoints are kept as a single string; nothing in this class parses them.
        /// </summary>
        public string Waypoints { get; set; }
        public bool ServerCreated { get; set; }
    }
}
