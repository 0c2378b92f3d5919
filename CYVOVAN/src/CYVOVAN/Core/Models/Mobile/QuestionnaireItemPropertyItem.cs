/*
 * Maps one property of a questionnaire item, the field a user answers, to a Guid-keyed SQLite row.
 * It points up to its item through the indexed QuestionnaireItemId and owns its settings and
 * dependants through cascading one-to-many links, while its lookup group is only read. Nested is
 * an in-memory list of further property items and is never a column.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using System;
using System.Collections.Generic;
using SQLite;
using System.ComponentModel;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireItemPropertyItem : IGuidPrimaryKey, ISyncTable
    {
        public QuestionnaireItemPropertyItem()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        [Indexed]
        public Guid QuestionnaireItemId { get; set; }
        public Guid? QuestionnaireLookupGroupId { get; set; }
        public Guid? QuestionnaireQuestionPropertyItemId { get; set; }
        public double Sequence { get; set; }
        public byte TypeId { get; set; }
        public string DefaultValue { get; set; }
        public string ClassName { get; set; }
        public bool? Instance { get; set; }
        public int? MaxInstances { get; set; }
        public bool? Compulsory { get; set; }
        public bool? ReadOnly { get; set; }
        /// <summary>
        /// Settings and dependants are matched on their own QuestionnaireItemPropertyItemId.
        /// Cascading makes child-aware saves and deletes of this row carry them along, so removing
        /// a property item with children also removes its settings.
        /// </summary>
        [OneToMany("QuestionnaireItemPropertyItemId", CascadeOperations = CascadeOperation.All)]
        public List<QuestionnaireItemPropertyItemSetting> QuestionnaireItemPropertyItemSettings { get; set; }
        /// <summary>
        /// This is loaded from QuestionnaireLookupGroupId when children are read. ReadOnly means
        /// that saving this row with children never writes the lookup group back.
        /// </summary>
        [OneToOne("QuestionnaireLookupGroupId", ReadOnly = true)]
        public QuestionnaireLookupGroup QuestionnaireLookupGroup { get; set; }
        [OneToMany("QuestionnaireItemPropertyItemId", CascadeOperations = CascadeOperation.All)]
        public List<QuestionnaireDependant> QuestionnaireDependants { get; set; }
        [Ignore]
        public List<QuestionnaireItemPropertyItem> Nested { get; set; }

        public bool ServerCreated { get; set; }
    }
}
