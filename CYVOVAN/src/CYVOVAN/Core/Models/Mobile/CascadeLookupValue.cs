/*
 * Local SQLite row pairing a lookup value with a parent lookup value, with a copied name and an
 * optional selection state.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class CascadeLookupValue : IGuidPrimaryKey, ISyncTable
    {
        public CascadeLookupValue()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        /// <summary>
        /// Neither id is indexed or mapped as a relationship, so finding the children of a parent
        /// scans the table.
        /// </summary>
        public Guid ParentLookupValueId { get; set; }
        public Guid LookupValueId { get; set; }
        public bool? Selected { get; set; }
        public string Name { get; set; }
        public bool ServerCreated { get; set; }
    }
}
