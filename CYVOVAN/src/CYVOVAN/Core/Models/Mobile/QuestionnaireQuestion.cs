/*
 * Stores one questionnaire question as a SQLite row keyed by a Guid, holding a Name and a
 * ClassName.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireQuestion : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }

        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The class name is kept as plain text; nothing here checks that it names an existing
        /// type.
        /// </summary>
        public string ClassName { get; set; }
        public bool ServerCreated { get; set; }
    }
}
