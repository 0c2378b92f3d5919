/*
 * Stores one woundcare subtype under the woundcare type named by WoundcareTypeId, as a SQLite row
 * keyed by a Guid.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class WoundcareSubType : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid WoundcareTypeId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A non-nullable double, so each subtype has a position.
        /// </summary>
        public double Sequence { get; set; }

        public bool ServerCreated { get; set; }
    }
}
