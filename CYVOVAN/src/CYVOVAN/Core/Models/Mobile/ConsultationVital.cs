/*
 * Stores one measured vital value for a consultation and builds a display label from it and its
 * Vital definition.
 */
using Torretec.Interfaces;
using SQLiteNetExtensions.Attributes;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationVital : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationVital()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid ConsultationId { get; set; }

        public Guid VitalId { get; set; }

        public decimal? Value { get; set; }

        public byte Status { get; set; }
        public DateTime DateStamp { get; set; }
        public Guid ChangedBy { get; set; }
        public bool ServerCreated { get; set; }

        /// <summary>
        /// Filled from VitalId on cascade reads but marked ReadOnly, so saving with children never
        /// writes the Vital back.
        /// </summary>
        [OneToOne("VitalId", CascadeOperations = CascadeOperation.CascadeRead, ReadOnly = true)]
        public Vital Vital { get; set; }

        [SQLite.Ignore]
        public string DisplayVital
        {
            get
            {
                // With no value the label is empty. For example, Name Pulse, unit bpm and Value 72
                // give "Pulse(bpm) : 72", while a null Vital gives " : 72".
                if (!this.Value.HasValue) return "";
                var units = string.IsNullOrEmpty(this.Vital?.UnitOfMeasure) ? "" : "(" + this.Vital?.UnitOfMeasure + ")";
                return $"{this.Vital?.Name}{units} : {this.Value}";
            }
        }
    }
}
