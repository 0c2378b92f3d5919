/*
 * Local SQLite row excluding an application object, optionally scoped to an app, an organisation
 * or a role, and owning its extended settings through SQLiteNetExtensions.
 */
using Repository.Models.DbModels.Ext;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ApplicationObjectExclusion : IGuidPrimaryKey, ISyncTable
    {
        public ApplicationObjectExclusion()
        {
        }

        [PrimaryKey] public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedById { get; set; }
        public Guid ApplicationObjectId { get; set; }
        public Guid? AppId { get; set; }
        public Guid? OrganisationId { get; set; }
        public Guid? RoleId { get; set; }
        /// <summary>
        /// Excluded is stored as a byte, not a bool.
        /// </summary>
        public byte Excluded { get; set; }
        public bool ServerCreated { get; set; }
        /// <summary>
        /// The children link back through their ApplicationObjectSettingId, which must equal this
        /// Id; inserting, reading or deleting with children cascades to this list.
        /// </summary>
        [OneToMany("ApplicationObjectSettingId", CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeRead | CascadeOperation.CascadeDelete)]
        public List<ApplicationObjectExtendedSetting> ExtendedSettings { get; set; }
    }
}
