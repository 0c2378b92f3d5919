/*
 * Stores one woundcare sales territory as a SQLite row keyed by a Guid, with a name and a required
 * position.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class WoundcareSalesTerritory : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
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
        /// A non-nullable double, so every row has a position.
        /// </summary>
        public double Sequence { get; set; }

        public bool ServerCreated { get; set; }
    }
}
