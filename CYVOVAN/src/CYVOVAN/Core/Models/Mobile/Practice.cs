/*
 * Maps a practice to a SQLite-net table whose only data beyond the sync columns is the practice
 * number.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced practice record keyed by practice number.
    /// </summary>
    public class Practice : IGuidPrimaryKey, ISyncTable
    {
        public Practice()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }
        /// <summary>
        /// PracticeNo is plain text with no index or uniqueness constraint, so duplicates are not
        /// rejected.
        /// </summary>
        public string PracticeNo { get; set; }

        public bool ServerCreated { get; set; }

    }
}
