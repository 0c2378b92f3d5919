/*
 * Defines a follow-up type row for the local SQLite store through sqlite-net: a Guid key, a name,
 * a status byte, a timestamp and a ServerCreated flag.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace CYVOVAN.Core.Models.Mobile
{
    public class FollowUpType : IGuidPrimaryKey, ISyncTable
    {
        public FollowUpType()
        {
        }

        /// <summary>
        /// sqlite-net's [PrimaryKey] makes Id the row key, so a second Insert with an Id already in
        /// the table violates the key.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public byte Status { get; set; }

        public DateTime DateStamp { get; set; }
        public bool ServerCreated { get; set; }
    }
}
