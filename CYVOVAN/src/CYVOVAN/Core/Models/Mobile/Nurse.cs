/*
 * Maps a nurse profile to a local SQLite-net table, with the shared sync columns stored next to
 * free-text professional details and a registration number string.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced nurse profile; EmailVerified is null until a verification state has been recorded.
    /// </summary>
    public class Nurse : IGuidPrimaryKey, ISyncTable
    {
        public Nurse()
        {


        }

        /// <summary>
        /// Id is the row key SQLite-net uses for updates and deletes, so it must be unique per
        /// nurse.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }

        public string Qualifications { get; set; }
        public string WhereStudied { get; set; }
        public string Suburb { get; set; }
        public string WorkExperience { get; set; }
        public string HPCSANumber { get; set; }
        public bool? EmailVerified { get; set; }

        public bool ServerCreated { get; set; }

    }
}
