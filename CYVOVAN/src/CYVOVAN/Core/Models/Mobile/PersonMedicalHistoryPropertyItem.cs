/*
 * Defines one property value of a person's medical history item for sqlite-net, with one nullable
 * column per value type and the group, name, sequence and type details that go with the property.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PersonMedicalHistoryPropertyItem : IGuidPrimaryKey, ISyncTable
    {
        public PersonMedicalHistoryPropertyItem()
        {


        }
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid PersonMedicalHistoryItemId { get; set; }

        public Guid MedicalHistoryItemPropertyItemId { get; set; }
        /// <summary>
        /// Each typed value column is nullable, so a row can set the one that fits and leave the
        /// rest NULL, and the class does not enforce that only one is set.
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
        /// <summary>
        /// DefaultValue is a string whatever the property's type, so any conversion to the typed
        /// columns happens outside this class.
        /// </summary>
        public string DefaultValue { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// The three sequences are nullable doubles, so a value such as 1.5 can sit between 1 and
        /// 2.
        /// </summary>
        public double? PropertySequence { get; set; }
        public double? ItemSequence { get; set; }
        public string Name { get; set; }
        public double? GroupSequence { get; set; }
        /// <summary>
        /// A nullable bool, so it is true, false or unset, and the row itself is not removed by
        /// this flag.
        /// </summary>
        public bool? MarkForDelete { get; set; }
        public int? TypeId { get; set; }
        public string Group { get; set; }

        public bool ServerCreated { get; set; }

    }
}
