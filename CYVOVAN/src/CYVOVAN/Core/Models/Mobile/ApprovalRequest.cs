/*
 * Local SQLite row for a named approval request with an optional sort order.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ApprovalRequest : IGuidPrimaryKey, ISyncTable
    {
        public ApprovalRequest()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedById { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A nullable double, so a row can lack an order, and values can sit between integers.
        /// </summary>
        public double? SortOrder { get; set; }
        public bool ServerCreated { get; set; }
    }
}
