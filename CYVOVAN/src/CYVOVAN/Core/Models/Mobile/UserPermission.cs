/*
 * Grants or excludes one permission for a user as a SQLite row keyed by a Guid, with an optional
 * app id and a name.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class UserPermission : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public Guid PermissionId { get; set; }
        /// <summary>
        /// A plain bool, so every row either grants or excludes its permission.
        /// </summary>
        public bool Exclude { get; set; }
        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }

        public string Name { get; set; }

        public bool ServerCreated { get; set; }
        /// <summary>
        /// Nullable, so a row may apply to no particular app.
        /// </summary>
        public Guid? AppId { get; set; }
    }
}
