/*
 * Local SQLite row for a person's address; its type is resolved through AddressTypeId, and the
 * display strings below are stored columns rather than values computed from the lines.
 */
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Address : IGuidPrimaryKey, ISyncTable
    {
        public Address()
        {
        }

        [PrimaryKey] public Guid Id { get; set; }

        /// <summary>
        /// Indexed so that lookups of every address for one person avoid a full table scan.
        /// </summary>
        [Indexed]
        public Guid PersonId { get; set; }

        public Guid? AddressTypeId { get; set; } 
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        public string Code { get; set; }
        public Guid? ChangedBy { get; set; }
        public DateTime? Datestamp { get; set; }
        public byte? Status { get; set; }
        public bool? IsDefault { get; set; }
        public string HomeNumber { get; set; }
        public string Line4 { get; set; }
        public string PersonDisplayName { get; set; }
        public string FullAddress { get; set; }
        public string AddressTypeName { get; set; }
        public bool ServerCreated { get; set; }

        /// <summary>
        /// Populated from AddressTypeId when the row is read with SQLiteNetExtensions'
        /// with-children calls; ReadOnly means saving with children does not rewrite AddressTypeId
        /// from this object, so change the id itself.
        /// </summary>
        [OneToOne("AddressTypeId", CascadeOperations = CascadeOperation.CascadeRead, ReadOnly = true)]
        public AddressType AddressType { get; set; }
    }
}
