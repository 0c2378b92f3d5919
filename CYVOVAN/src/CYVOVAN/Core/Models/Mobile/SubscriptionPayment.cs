/*
 * Stores one subscription payment record as a SQLite row keyed by a Guid, with a party id, a
 * request date and a paid-to date.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class SubscriptionPayment : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }
        /// <summary>
        /// All three are nullable, so a row may lack the party, the request date or the paid-to
        /// date.
        /// </summary>
        public DateTime? DateToRequest { get; set; }
        public Guid? PartyId { get; set; }
        public DateTime? DatePaidTo { get; set; }

        public bool ServerCreated { get; set; }
    }
}
