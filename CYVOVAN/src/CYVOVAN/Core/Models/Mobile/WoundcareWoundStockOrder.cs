using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Id must be set before insert, as the key is not marked AutoIncrement; the nullable date and
    /// progress id are stored as NULL when unset.
    /// </summary>
    public class WoundcareWoundStockOrder : IGuidPrimaryKey, ISyncTable
    {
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
        public bool ServerCreated { get; set; }

        /// <summary>
        /// stock_requirement_date
        /// </summary>
        public DateTime? StockRequirementDate { get; set; }
        /// <summary>
        /// stock_delivery_to
        /// </summary>
        public string StockDeliveryTo { get; set; }
        /// <summary>
        /// stock_order_by
        /// </summary>
        public string StockOrderBy { get; set; }
        /// <summary>
        /// woundcare_progress_id
        /// </summary>
        public Guid? WoundcareProgressId { get; set; }
    }
}
