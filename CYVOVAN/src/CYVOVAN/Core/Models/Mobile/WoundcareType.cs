using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Type of wound-care product
    /// </summary>
    public class WoundcareType : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// SQLite-net creates instances through this public parameterless constructor when reading
        /// rows, so keep it if other constructors are added.
        /// </summary>
        public WoundcareType()
        {
        }

        /// <summary>
        /// id
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// status
        /// </summary>
        public byte Status { get; set; }
        /// <summary>
        /// datestamp
        /// </summary>
        public DateTime Datestamp { get; set; }
        /// <summary>
        /// changed_by
        /// </summary>
        public string ChangedBy { get; set; }

        /// <summary>
        /// woundcare_category_id
        /// </summary>
        public Guid WoundcareCategoryId { get; set; }
        /// <summary>
        /// name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// sequence
        /// </summary>
        public double Sequence { get; set; }

        /// <summary>
        /// Stored as a column like each public property, so renaming it changes the local table.
        /// </summary>
        public bool ServerCreated { get; set; }
    }
}
