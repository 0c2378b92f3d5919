/*
 * Maps the contact kind lookup to a SQLite-net table keyed by Id.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced contact kind lookup referenced by PartyContact.TypeId.
    /// </summary>
    public class PartyContactType : IGuidPrimaryKey, ISyncTable
    {
        public PartyContactType()
        {


        }
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// ChangedBy is nullable here, so a row with no recorded editor stores null instead of
        /// Guid.Empty.
        /// </summary>
        public Guid? ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }


        public bool ServerCreated { get; set; }

    }
}
