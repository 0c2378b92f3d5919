/*
 * Maps one questionnaire item to a Guid-keyed SQLite table row that carries sync fields next to
 * its content. The item belongs to a questionnaire group through the indexed QuestionnaireGroupId,
 * and its property items load through the one-to-many link below.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Torretec.Common.FormBuilder.Models;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireItem : IGuidPrimaryKey, ISyncTable
    {
        public QuestionnaireItem()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        /// <summary>
        /// SQLite-Net Extensions fills this list from QuestionnaireItemPropertyItem rows whose
        /// QuestionnaireItemId equals this Id. Because cascade is set, reads, inserts and deletes
        /// done with children also reach those rows.
        /// </summary>
        [OneToMany("QuestionnaireItemId", CascadeOperations = CascadeOperation.All)]
        public List<QuestionnaireItemPropertyItem> QuestionnaireItemPropertyItems { get; set; }
        [Indexed]
        public Guid QuestionnaireGroupId { get; set; }
        public Guid? QuestionnaireQuestionnaireQuestionId { get; set; }
        public string Name { get; set; }
        public double Sequence { get; set; }
        public string GroupName { get; set; }
        public bool? Multiple { get; set; }
        public string ClassName { get; set; }
        public string InstanceGroup { get; set; }
        public int? MaxInstances { get; set; }
        public Guid? InstanceGroupId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
