/*
 * Defines a medical aid scheme row for sqlite-net with a name, the Guid of its medical aid, and
 * the usual status, timestamp and ChangedBy columns.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class MedicalAidScheme : IGuidPrimaryKey, ISyncTable
    {
        public MedicalAidScheme()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// Not nullable and not declared as a foreign key, so the code that writes the row must set
        /// it.
        /// </summary>
        public Guid MedicalAidId { get; set; }
        public string Name { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }

        public bool ServerCreated { get; set; }

    }
}
