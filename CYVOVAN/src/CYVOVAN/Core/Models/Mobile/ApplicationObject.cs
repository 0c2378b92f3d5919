/*
 * Local SQLite row for a named application object that can sit under another object through
 * ParentId, with copied parent, label and group names.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ApplicationObject : IGuidPrimaryKey, ISyncTable
    {
        public ApplicationObject()
        {
        }

        [PrimaryKey] 
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedById { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A NULL ParentId marks an object with no parent; ParentName is a stored copy, not read
        /// from the parent row.
        /// </summary>
        public Guid? ParentId { get; set; }
        public bool? Selected { get; set; }
        public string ParentName { get; set; }
        public string LabelName { get; set; }
        public string GroupName { get; set; }
        public bool ServerCreated { get; set; }
    }
}
