/*
 * Defines a party contact row for sqlite-net that holds a value string for a party, a Guid type id
 * and a default flag.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PartyContact : IGuidPrimaryKey, ISyncTable
    {
        public PartyContact()
        {


        }
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid PartyId { get; set; }
        /// <summary>
        /// A Guid here, unlike the byte TypeId of PartyAddress.
        /// </summary>
        public Guid TypeId { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// A non-nullable bool, so a new row starts as not default.
        /// </summary>
        public bool IsDefault { get; set; }

        public Guid? ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }

        public bool ServerCreated { get; set; }

    }
}
