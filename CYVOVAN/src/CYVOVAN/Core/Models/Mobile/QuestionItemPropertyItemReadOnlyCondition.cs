/*
 * Records one read-only condition for the row named by QuestionItemPropertyItemId, as a SQLite row
 * keyed by a Guid, with ReadOnlyId, ReadOnlyType and ReadOnlyValue as separate columns.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionItemPropertyItemReadOnlyCondition : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid QuestionItemPropertyItemId { get; set; }
        /// <summary>
        /// A nullable byte, so a condition may have no group, and a set group number lies between 0
        /// and 255.
        /// </summary>
        public byte? ReadOnlyGroup { get; set; }
        public Guid ReadOnlyId { get; set; }
        public string ReadOnlyType { get; set; }
        public string ReadOnlyValue { get; set; }
        public bool ServerCreated { get; set; }
    }
}
