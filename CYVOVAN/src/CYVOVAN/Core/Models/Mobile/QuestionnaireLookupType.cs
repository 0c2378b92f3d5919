/*
 * Stores one named questionnaire lookup type as a SQLite row keyed by a Guid, with Status,
 * Datestamp and a text ChangedBy.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireLookupType : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public string Name { get; set; }
        public bool ServerCreated { get; set; }
    }
}
