/*
 * Stored as a SQLite row keyed by Id that ties a voucher code to a person, indexed by PersonId.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace Repository.Models.DbModels
{
    public class PersonVoucher : IGuidPrimaryKey, ISyncTable
    {
        public string VoucherCode { get; set; }
        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        [Indexed]
        public Guid PersonId { get; set; }
        /// <summary>
        /// Redeemed is kept as a byte rather than a bool.
        /// </summary>
        public byte Redeemed { get; set; }
        public bool ServerCreated { get; set; }
    }
}
