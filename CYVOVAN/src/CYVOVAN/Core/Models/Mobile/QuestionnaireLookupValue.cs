/*
 * Maps one selectable value of a lookup group to a SQLite row. The row is indexed on
 * QuestionnaireLookupGroupId so a group's values can be fetched by that key. Parents and
 * ConsultationTypeIds are in-memory lists next to the single stored ParentId and
 * ConsultationTypeId columns.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using System;
using System.Collections.Generic;
using SQLite;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireLookupValue : IGuidPrimaryKey, ISyncTable
    {
        public QuestionnaireLookupValue()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        [Indexed]
        public Guid QuestionnaireLookupGroupId { get; set; }
        public string Name { get; set; }
        public double Sequence { get; set; }
        public Guid? ParentId { get; set; }
        public bool ServerCreated { get; set; }

        /// <summary>
        /// SQLite ignores this list, so parent links stored as QuestionnaireLookupValueParents rows
        /// are not loaded into it automatically.
        /// </summary>
        [Ignore]
        public List<QuestionnaireLookupValueParents> QuestionnaireLookupValueParentValues { get; set; }

        public Guid QuestionnaireLookupValueId { get; set; }
        [Ignore]
        public List<Guid> Parents { get; set; }

        public Guid? ProjectId { get; set; }

        [Ignore]
        public List<Guid> ConsultationTypeIds { get; set; }
        public Guid? ConsultationTypeId { get; set; }
    }
}
