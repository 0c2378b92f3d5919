/*
 * Local SQLite link row enabling a consultation batch type for an app and marking whether it
 * appears on the home screen.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class AppConsultationBatchType : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey] public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        /// <summary>
        /// ChangedBy is a string column here, not a Guid.
        /// </summary>
        public string ChangedBy { get; set; }
        public Guid AppId { get; set; }
        public Guid ConsultationBatchTypeId { get; set; }
        public bool IsHomeScreenItem { get; set; }
        public bool ServerCreated { get; set; }
    }
}
