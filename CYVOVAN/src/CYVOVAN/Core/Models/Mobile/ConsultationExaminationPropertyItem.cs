/*
 * Stores one property value captured for a consultation examination item, together with that
 * property's name, group, default value and sequence fields.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationExaminationPropertyItem : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationExaminationPropertyItem()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
       
        public Guid ConsultationExaminationItemId { get; set; }
        public Guid ExaminationItemPropertyItemId { get; set; }

        /// <summary>
        /// The value sits in one of six typed columns. Each is nullable, so the slots a property
        /// leaves unused stay NULL in the table.
        /// </summary>
        public bool? BitValue { get; set; }
        public string StringValue { get; set; }
        public Guid? GuidValue { get; set; }
        public int? IntegerValue { get; set; }
        public double? FloatValue { get; set; }
        public DateTime? DateValue { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }
        public int? Instance { get; set; }
        public string DefaultValue { get; set; }

        public string Group { get; set; }

        public string GroupName { get; set; }

        /// <summary>
        /// Ordering is split into group, item and property sequences, all nullable doubles.
        /// </summary>
        public double? GroupSequence { get; set; }

        public double? ItemSequence { get; set; }

        public bool? MarkForDelete { get; set; }

        public string Name { get; set; }

        public double? PropertySequence { get; set; }

        public int? TypeId { get; set; }

        public Guid? ExaminationGroupId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
