/*
 * Maps one permission grant for a party under a role to a SQLite-net table, linking PartyId,
 * RoleId and PermissionId by Guid.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Per-party, per-role permission grant; Excluded and Rights adjust what the role would give.
    /// </summary>
    public class PartyRolePermission : IGuidPrimaryKey, ISyncTable
    {
        public PartyRolePermission()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid PartyId { get; set; }

        public Guid RoleId { get; set; }

        public Guid PermissionId { get; set; }
        public bool Excluded { get; set; }

        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }
        /// <summary>
        /// Rights is nullable, so null is distinct from zero and means no rights value was stored
        /// for this grant.
        /// </summary>
        public int? Rights { get; set; }

        public bool ServerCreated { get; set; }

    }
}
