/*
 * Stored as a SQLite row keyed by Id holding one named value for an application object setting.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace Repository.Models.DbModels.Ext
{
    public class ApplicationObjectExtendedSetting : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        /// <summary>
        /// Links this row to its parent setting by id.
        /// </summary>
        public Guid ApplicationObjectSettingId { get; set; }
        public string Value { get; set; }
        public bool ServerCreated { get; set; }
        public string Name { get; set; }
    }
}
