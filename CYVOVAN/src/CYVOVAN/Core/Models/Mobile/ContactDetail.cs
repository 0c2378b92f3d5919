/*
 * Stores one contact number for a person, with its type held both as an id and as a name string.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ContactDetail : IGuidPrimaryKey,   ISyncTable
    {
        public ContactDetail()
        {
        }

        [PrimaryKey()]
        public Guid Id { get; set; }

        /// <summary>
        /// Indexed so that fetching every contact for one person does not scan the whole table.
        /// </summary>
        [Indexed()]
        public Guid PersonId { get; set; }
        public string ContactNo { get; set; }
        public bool? IsDefault { get; set; }
        public Guid? ChangedBy { get; set; }
        public DateTime? Datestamp { get; set; }
        public byte? Status { get; set; }
        public Guid? ContactDetailTypeId { get; set; }
        public string ContactDetailTypeName { get; set; }
        public string PersonDisplayName { get; set; }

        public bool ServerCreated { get; set; }

        /// <summary>
        /// Filled from ContactDetailTypeId on cascade reads only; ReadOnly keeps cascade writes
        /// from saving it.
        /// </summary>
        [OneToOne("ContactDetailTypeId", CascadeOperations = CascadeOperation.CascadeRead, ReadOnly = true)]
        public LookupValue ContactDetailType { get; set; }
    }
}
