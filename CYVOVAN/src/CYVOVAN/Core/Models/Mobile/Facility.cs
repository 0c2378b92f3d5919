/*
 * Describes a facility as a local SQLite row keyed by a Guid, with an optional parent facility and
 * a list of project links joined through their FacilityId.
 */
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Facility : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid? ParentId { get; set; }
        public Byte TypeId { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public string PracticeNo { get; set; }

        /// <summary>
        /// With CascadeOperation.All, the extension library's recursive read, insert and delete
        /// calls also handle these child link rows.
        /// </summary>
        [OneToMany("FacilityId", CascadeOperations = CascadeOperation.All)]
        public List<FacilityProject> FacilityProjects { get; set; }
        public bool ServerCreated { get; set; }
    }
}
