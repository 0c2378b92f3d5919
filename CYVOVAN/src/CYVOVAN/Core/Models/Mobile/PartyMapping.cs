/*
 * Defines a mapping row for sqlite-net that pairs two party Guids, P_PartyId and Q_PartyId, with
 * status, timestamp and ChangedBy columns.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// The class declares no [PrimaryKey] and does not implement IGuidPrimaryKey, so sqlite-net
    /// creates the table without a key column.
    /// </summary>
    public class PartyMapping : ISyncTable
    {
        public PartyMapping()
        {
        }



        public Guid P_PartyId { get; set; }

        public Guid Q_PartyId { get; set; }
        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }

        public bool ServerCreated { get; set; }

    }
}
