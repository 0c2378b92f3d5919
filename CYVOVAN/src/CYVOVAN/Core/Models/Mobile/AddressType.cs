/*
 * Local SQLite lookup row naming a kind of address; Address rows point at it through AddressTypeId
 * and load it read-only.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class AddressType : IGuidPrimaryKey, ISyncTable
    {
        public AddressType()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }

        public byte? Status { get; set; }
        public DateTime? Datestamp { get; set; }
        public Guid? ChangedBy { get; set; }
        public bool ServerCreated { get; set; }
    }
}
