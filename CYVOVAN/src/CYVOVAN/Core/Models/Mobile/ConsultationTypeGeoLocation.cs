/*
 * Links a consultation type to a project as a SQLite row. It joins the parent's
 * ConsultationTypeGeoLocations list by ConsultationTypeId, and ProjectId is required here.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationTypeGeoLocation : IGuidPrimaryKey , ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid ConsultationTypeId { get; set; }
        public bool ServerCreated { get; set; }
        public Guid ProjectId { get; set; }
    }
}
