/*
 * Defines a grade row for sqlite-net, keyed by a Guid, with a name, an optional sort order, a
 * status byte, a timestamp and a ChangedById Guid.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Grade : IGuidPrimaryKey, ISyncTable
    {
        public Grade()
        {


        }


        [PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a grade may have no SortOrder and the column then holds NULL.
        /// </summary>
        public double? SortOrder { get; set; }

        public bool ServerCreated { get; set; }

    }
}
