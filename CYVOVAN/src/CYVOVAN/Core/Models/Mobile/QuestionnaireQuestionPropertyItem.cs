/*
 * Stores one property item of a questionnaire question as a SQLite row keyed by a Guid, tying a
 * question id to a lookup group id.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireQuestionPropertyItem : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid QuestionnaireQuestionId { get; set; }
        public Guid QuestionnaireLookupGroupId { get; set; }
        /// <summary>
        /// A byte, so the type id ranges from 0 to 255.
        /// </summary>
        public byte TypeId { get; set; }
        /// <summary>
        /// Kept as text whatever TypeId is, so typed defaults have to be parsed by the reader.
        /// </summary>
        public string DefaultValue { get; set; }
        public string ClassName { get; set; }
        public bool ServerCreated { get; set; }
    }
}
