/*
 * Link row tying one questionnaire category to a consultation batch type. It loads into the
 * parent's list only when ConsultationBatchTypeId holds that parent's Id.
 */
using Torretec.Interfaces;
using SQLiteNetExtensions.Attributes;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationBatchTypeQuestionnaireCategory : IGuidPrimaryKey , ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid ConsultationBatchTypeId { get; set; }
        public Guid QuestionnaireCategoryId { get; set; }
        public bool ServerCreated { get; set; }

       

    }
}
