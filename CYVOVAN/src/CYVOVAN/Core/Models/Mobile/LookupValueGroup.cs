/*
 * Defines a lookup value group row for sqlite-net with a name, a short name and an optional
 * cascade group Guid, plus status, timestamp and ChangedBy fields.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class LookupValueGroup : IGuidPrimaryKey, ISyncTable
    {
        public LookupValueGroup()
        {


        }
        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        /// <summary>
        /// Unlike most rows here, ChangedBy is a string and is stored as text.
        /// </summary>
        public string ChangedBy { get; set; }
        public string NameShort { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a group with no cascade group stores NULL.
        /// </summary>
        public Guid? CascadeLookupValueGroupId { get; set; }

        public bool ServerCreated { get; set; }

    }
}
