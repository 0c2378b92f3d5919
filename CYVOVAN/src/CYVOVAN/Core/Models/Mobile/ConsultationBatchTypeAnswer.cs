using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced link of a consultation to a batch type it was answered for; DeleteNote marks a removed
    /// link.
    /// </summary>
    public class ConsultationBatchTypeAnswer : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid? ConsultationId { get; set; }

        public Guid ConsultationBatchTypeId { get; set; }

        public bool DeleteNote { get; set; }

        public bool ServerCreated { get; set; }
    }
}
