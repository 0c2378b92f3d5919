/*
 * Defines a medical history item row for sqlite-net that links a person Guid to a medical history
 * group Guid, with status, timestamp and ChangedBy columns.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PersonMedicalHistoryItem : IGuidPrimaryKey, ISyncTable
    {
        public PersonMedicalHistoryItem()
        {


        }
        [PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// Both ids are plain Guid columns and are not declared as foreign keys.
        /// </summary>
        public Guid PersonId { get; set; }

        public Guid MedicalHistoryGroupId { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }

        public bool ServerCreated { get; set; }

    }

}
