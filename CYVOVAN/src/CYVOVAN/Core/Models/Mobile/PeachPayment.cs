/*
 * Defines a payment record for sqlite-net holding the amount, currency, card brand and type,
 * payment and checkout ids, the raw result JSON with its code and description, and optional links
 * to a consultation or a subscription payment.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PeachPayment : IGuidPrimaryKey, ISyncTable
    {
        public PeachPayment()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }

        public Guid ChangedBy { get; set; }
        /// <summary>
        /// Amount and ProcessedAmount are separate nullable decimals, so the class does not require
        /// them to match.
        /// </summary>
        public decimal? Amount { get; set; }
        public string Currency { get; set; }
        public string Brand { get; set; }
        public string Type { get; set; }
        public Guid? ConsultationId { get; set; }
        public string PaymentId { get; set; }
        /// <summary>
        /// The result JSON is kept as one text column, next to ResultCode and
        /// ResultCodeDescription, and the class does not parse it.
        /// </summary>
        public string ResultJson { get; set; }
        public string ResultCode { get; set; }
        public string ResultCodeDescription { get; set; }
        /// <summary>
        /// A nullable bool, so the row has three states: true, false or not set (NULL).
        /// </summary>
        public bool? PaymentSuccess { get; set; }
        public string CheckOutId { get; set; }
        public string TransactionId { get; set; }
        public string InvoiceId { get; set; }
        public decimal? ProcessedAmount { get; set; }
        public Guid? SubscriptionPaymentId { get; set; }

        public bool ServerCreated { get; set; }

    }
}
