/*
 * Maps a permission node to a SQLite-net table; rows link to parents by ParentId and may be scoped
 * to an app through the nullable AppId.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Permissions form a tree through ParentId; a null ParentId marks a root.
    /// </summary>
    public class Permission : IGuidPrimaryKey, ISyncTable
    {
        public Permission()
        {


        }
        [PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// Nothing here checks that ParentId names an existing row or that the chain is acyclic, so
        /// tree walks must not assume either.
        /// </summary>
        public Guid? ParentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }
        public bool IsAssignable { get; set; }
        public bool IsRequired { get; set; }
        public Guid? AppId { get; set; }
        public int? Rights { get; set; }
        public bool? Selected { get; set; }
        public bool ServerCreated { get; set; }
        public bool? SystemPermission { get; set; }
    }
}
