/*
 * Local SQLite link row enabling an identification type for an app, with an optional sequence
 * value.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class AppIdentificationType : IGuidPrimaryKey, ISyncTable
    {
        public AppIdentificationType()
        {
        }
        [PrimaryKey] public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid AppId { get; set; }
        public Guid IdentificationTypeId  { get; set; }
        /// <summary>
        /// A nullable double, so a row may lack a sequence, and values can fall between whole
        /// numbers.
        /// </summary>
        public double? Sequence { get; set; }
        public bool ServerCreated { get; set; }
    }
}
