/*
 * Stores one lookup value for a project as a SQLite row keyed by Id, grouped by LookupValueGroupId
 * and ordered by a double Sequence, with an optional parent and server id.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class LookupValue : IGuidPrimaryKey, ISyncTable
    {
        public Guid LookupId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid? ParentId { get; set; }
        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }

        /// <summary>
        /// The index speeds queries that filter on the group; it is not unique, so many values can
        /// share one group.
        /// </summary>
        [Indexed]
        public Guid LookupValueGroupId { get; set; }
        public string Name { get; set; }
        public double Sequence { get; set; }
        public bool? Selected { get; set; }
        public bool ServerCreated { get; set; }

        /// <summary>
        /// The value's id on the server (NewLookupValueCreated matches on it) and the local flags a
        /// server refresh keeps.
        /// </summary>
        public Guid? LookupValueId { get; set; }
        public bool? C { get; set; }
        public bool? D { get; set; }
        public bool? F { get; set; }
        public bool? U { get; set; }
    }
}
