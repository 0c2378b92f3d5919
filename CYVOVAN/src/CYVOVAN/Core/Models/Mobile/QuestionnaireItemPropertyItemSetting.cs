/*
 * Stores one named setting for the row given by QuestionnaireItemPropertyItemId, as a SQLite row
 * keyed by a Guid.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireItemPropertyItemSetting : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }

        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid QuestionnaireItemPropertyItemId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Held as a string whatever the setting means, so numbers or flags have to be written as
        /// text and parsed by the reader.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// A nullable double, so a setting may have no position.
        /// </summary>
        public double? Sequence { get; set; }
        public bool ServerCreated { get; set; }
    }
}
