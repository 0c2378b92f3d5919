/*
 * Defines a metadata item row for sqlite-net with a name and a context type Guid, plus status,
 * timestamp and ServerCreated columns.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace CYVOVAN.Core.Models.Mobile
{
    public class MetadataItem : IGuidPrimaryKey, ISyncTable
    {
        public MetadataItem()
        {
        }



        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid ContextTypeId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so the row may store no ChangedBy value.
        /// </summary>
        public Guid? ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }
        public bool ServerCreated { get; set; }
    }
}
