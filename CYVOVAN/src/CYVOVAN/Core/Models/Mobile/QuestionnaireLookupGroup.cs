/*
 * Maps a named group of lookup values to a Guid-keyed SQLite row, tied to a lookup type and
 * optionally to a project.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using System;
using System.Collections.Generic;
using SQLite;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireLookupGroup : IGuidPrimaryKey, ISyncTable
    {
        public QuestionnaireLookupGroup()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public string Name { get; set; }
        public Guid QuestionnaireLookupTypeId { get; set; }
        public bool ServerCreated { get; set; }

        /// <summary>
        /// This list is not a column, so the group's values exist here only when assigned in
        /// memory, and saving the group does not store them.
        /// </summary>
        [Ignore]
        public List<QuestionnaireLookupValue> QuestionnaireLookupValues { get; set; }
        public Guid QuestionnaireLookupGroupId { get; set; }
        public Guid? ProjectId { get; set; }
    }
}
