/*
 * Holds one predictive-text entry, a Name with its Definition, as a SQLite row keyed by a Guid,
 * with PredictiveTextGroupId carrying a group's Guid and Status, DateStamp and ChangedBy recording
 * the last change.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PredictiveTextItem : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid PredictiveTextGroupId { get; set; }

        public string Name { get; set; }

        public string Definition { get; set; }

        public byte Status { get; set; }

        public DateTime DateStamp { get; set; }

        public Guid ChangedBy { get; set; }

        public bool ServerCreated { get; set; }
    }
}
