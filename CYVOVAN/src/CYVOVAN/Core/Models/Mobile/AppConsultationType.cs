/*
 * Local SQLite link row between an app and a consultation type, carrying stored copies of both
 * names and optional flags.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class AppConsultationType : IGuidPrimaryKey, ISyncTable
    {
        public AppConsultationType() { }

        [PrimaryKey] public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid AppId { get; set; }
        public Guid ConsultationTypeId { get; set; }
        /// <summary>
        /// Selected and DisplaySameDayConsultationWarning are nullable, so a row may hold NULL as
        /// well as true or false.
        /// </summary>
        public bool? Selected { get; set; }
        public string AppName { get; set; }
        public bool? DisplaySameDayConsultationWarning { get; set; }
        public string ConsultationTypeName { get; set; }
        public bool ServerCreated { get; set; }
    }
}
