/*
 * Local SQLite link row attaching a lookup value to an app, with a copied name, an optional
 * sequence and a selection state.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class AppLookupValue : IGuidPrimaryKey, ISyncTable
    {
        public AppLookupValue()
        {
        }

        [PrimaryKey] public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid AppId { get; set; }
        public Guid LookupValueId { get; set; }
        /// <summary>
        /// Excluded is a non-nullable bool, so it reads false when never set, while Selected may be
        /// NULL.
        /// </summary>
        public bool Excluded { get; set; }
        public string Name { get; set; }
        public double? Sequence { get; set; }
        public bool? Selected { get; set; }
        public string AppName { get; set; }
        public bool ServerCreated { get; set; }
    }
}
