/*
 * Defines local SQLite rows for an organisation, with an optional parent, default user and role,
 * and its permission rows, plus a separate table that maps users to roles inside an organisation.
 */
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Organisation : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid? ParentId { get; set; }
        public Byte TypeId { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        /// <summary>
        /// The server's internal number of the organisation; projects point to it.
        /// </summary>
        public int? InternalId { get; set; }
        public Guid? DefaultUserId { get; set; }
        public Guid? DefaultRoleId { get; set; }

       public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }

        /// <summary>
        /// Child PermissionWithRights rows point back through their OrganisationId and follow the
        /// recursive read, insert and delete calls.
        /// </summary>
        [OneToMany("OrganisationId", CascadeOperations = CascadeOperation.All)]
        public List<PermissionWithRights> PermissionsWithRights { get; set; }

        /// <summary>
        /// Ignore keeps this list, like RoleIds below, out of the table, so it is never stored and
        /// stays null after a read until code sets it.
        /// </summary>
        [Ignore]
        public List<Guid> Projects { get; set; }

        [Ignore]
        public List<Guid> RoleIds { get; set; }
        public byte Status { get; set; }
        public bool? Selected { get; set; }
        public bool? IsPractice { get; set; }
        public bool ServerCreated { get; set; }
    }

    /// <summary>
    /// Each row ties one required organisation to an optional user and an optional role.
    /// </summary>
    public class OrgUserRole
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid OrganisationId { get; set; }
     
        public Guid? UserId { get; set; }
        public Guid? RoleId { get; set; }
    }
}
