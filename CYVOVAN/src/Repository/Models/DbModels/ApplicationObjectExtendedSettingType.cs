/*
 * Stored as a SQLite row keyed by Id that names a setting type and optionally links it to a lookup
 * value group.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace Repository.Models.DbModels
{
    public class ApplicationObjectExtendedSettingType : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        /// <summary>
        /// ChangedBy is a string here, unlike the Guid used in the DTOs.
        /// </summary>
        public string ChangedBy { get; set; }
        public string Name { get; set; }
        public Guid? LookupValueGroupId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
