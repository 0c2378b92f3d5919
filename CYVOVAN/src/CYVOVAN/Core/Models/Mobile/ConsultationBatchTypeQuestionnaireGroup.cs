/*
 * Link row tying one questionnaire group to a consultation batch type. It is loaded into the
 * parent's list by matching ConsultationBatchTypeId against the parent's Id.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationBatchTypeQuestionnaireGroup : IGuidPrimaryKey , ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid ConsultationBatchTypeId { get; set; }
        public Guid QuestionnaireGroupId { get; set; }
        public bool ServerCreated { get; set; }

       
    }
}
