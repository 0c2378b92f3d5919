/*
 * Stores one woundcare stock item as a SQLite row keyed by a Guid, with a stock code, a name and a
 * NAPPI code.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class WoundcareStockItem : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        /// <summary>
        /// Both codes are plain strings; nothing here checks their format or uniqueness.
        /// </summary>
        public string StockCode { get; set; }
        public string Name { get; set; }
        public string NappiCode { get; set; }

        public bool ServerCreated { get; set; }
    }


}
