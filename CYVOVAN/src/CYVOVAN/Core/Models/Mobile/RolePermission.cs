/*
 * Stores one role-permission pair with its Rights value as a SQLite row.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Has no Id and no column marked as primary key, so rows are told apart only by their values,
    /// and nothing here stops a duplicate pair.
    /// </summary>
    public class RolePermission : Torretec.Interfaces.ISyncTable
    {  
        public Guid RoleId { get; set; } 
        public Guid PermissionId { get; set; }
        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }
        public int? Rights { get; set; } 

        public bool ServerCreated { get; set; }
    }
}
