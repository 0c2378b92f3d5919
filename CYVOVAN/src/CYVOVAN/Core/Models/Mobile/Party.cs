/*
 * Defines a party row for sqlite-net that holds only its Guid key and the status, timestamp and
 * ChangedBy columns, while address, contact, role and mapping rows carry PartyId Guids.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Party : IGuidPrimaryKey, ISyncTable
    {
        public Party()
        {


        }
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }

        public bool ServerCreated { get; set; }

    }
}
