/*
 * Stores one answer to a question property as a SQLite row, filed under a group answer through the
 * indexed QuestionnaireGroupAnswerId. The answer sits in one of six typed nullable columns, and
 * Value turns whichever one is filled into text. Item can carry the matching question in memory,
 * but SQLite ignores it.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using System;
using SQLite;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireItemPropertyItemAnswer : IGuidPrimaryKey, ISyncTable
    {
        public QuestionnaireItemPropertyItemAnswer()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        [Indexed]
        public Guid QuestionnaireGroupAnswerId { get; set; }
        /// <summary>
        /// Matches QuestionnaireItemPropertyItem.Id. Item is ignored by SQLite, so it is not loaded
        /// from this key when the row is read.
        /// </summary>
        public Guid QuestionnaireItemPropertyItemId { get; set; }
        /// <summary>
        /// Value checks the typed columns in the order string, Guid, integer, float, date, bit, and
        /// the first non-null one wins. For example, with StringValue null, IntegerValue 5 and
        /// BitValue true, Value is "5". If all six are null, Value is null. Numbers and dates are
        /// formatted in the current culture.
        /// </summary>
        public bool? BitValue { get; set; }
        public string StringValue { get; set; }
        public Guid? GuidValue { get; set; }
        public int? IntegerValue { get; set; }
        public double? FloatValue { get; set; }
        public DateTime? DateValue { get; set; }
        public int? Instance { get; set; }
        public string DefaultValue { get; set; }
        public string Group { get; set; }
        public string GroupName { get; set; }
        public double? GroupSequence { get; set; }
        public double? ItemSequence { get; set; }
        public bool? MarkForDelete { get; set; }
        public string Name { get; set; }
        public string MobileValue { get; set; }
        public double? PropertySequence { get; set; }
        public int? TypeId { get; set; }
        public Guid? QuestionnaireGroupId { get; set; }
        public bool ServerCreated { get; set; }

        /// <summary>
        /// The question this answers, when loaded; not stored.
        /// </summary>
        [Ignore]
        public QuestionnaireItemPropertyItem Item { get; set; }

        /// <summary>
        /// The answer as text, from whichever value column is set.
        /// </summary>
        [Ignore]
        public string Value => StringValue ?? GuidValue?.ToString() ?? IntegerValue?.ToString() ?? FloatValue?.ToString()
            ?? DateValue?.ToString() ?? BitValue?.ToString();
    }
}
