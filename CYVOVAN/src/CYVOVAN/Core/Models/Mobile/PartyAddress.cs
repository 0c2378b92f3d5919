/*
 * Defines a party address row for sqlite-net tied to a party Guid, with a byte type id and two
 * free text fields.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PartyAddress : IGuidPrimaryKey, ISyncTable
    {
        public PartyAddress()
        {


        }
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid PartyId { get; set; }
        /// <summary>
        /// A byte, so the type id ranges from 0 to 255, and the class does not check it against any
        /// list.
        /// </summary>
        public byte TypeId { get; set; }
        /// <summary>
        /// Field1 and Field2 are untyped strings, and what each holds depends on how TypeId is read
        /// elsewhere.
        /// </summary>
        public string Field1 { get; set; }
        public string Field2 { get; set; }

        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }
        public bool ServerCreated { get; set; }
    }


}
