/*
 * Allows one payment method, held as a byte code, for a consultation type within a project. Rows
 * join the parent's list through ConsultationTypeId.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationTypePaymentMethod : IGuidPrimaryKey, ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid ConsultationTypeId { get; set; }
        public byte PaymentMethod { get; set; }
        public bool ServerCreated { get; set; }
        public Guid ProjectId { get; set; }
    }
}
