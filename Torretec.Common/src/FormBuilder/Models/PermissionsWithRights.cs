/*
 * Carries a list of permission and rights entries, each optionally tied to an organisation or
 * user.
 */
using System;
using System.Collections.Generic;

namespace Torretec.Common.FormBuilder.Models
{
    public class PermissionsWithRights
    {
        /// <summary>
        /// Null after construction until assigned or deserialized.
        /// </summary>
        public List<PermissionSerialized> Permissions { get; set; }

        public PermissionsWithRights()
        {
            
        }
    }

    public class PermissionSerialized
    {
        public int Permission { get; set; }

        public int Rights { get; set; }

        public Guid? Id { get; set; }

        public Guid? OrganisationId { get; set; }

        public Guid? UserId { get; set; }

        public PermissionSerialized()
        {
        }
    }
}
