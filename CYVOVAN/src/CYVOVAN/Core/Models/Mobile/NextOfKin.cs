/*
 * Defines a next-of-kin row for sqlite-net tied to a patient Guid, with a name, email, cell number
 * and relationship text, plus status, timestamp and ChangedBy columns.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class NextOfKin : IGuidPrimaryKey, ISyncTable
    {
        public NextOfKin()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// [Indexed] makes sqlite-net create an index on PatientId, so finding every next-of-kin
        /// row for one patient does not need a full table scan.
        /// </summary>
        [Indexed]
        public Guid PatientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string CellNo { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }
        public string Relationship { get; set; }

        public bool ServerCreated { get; set; }
    }
}
