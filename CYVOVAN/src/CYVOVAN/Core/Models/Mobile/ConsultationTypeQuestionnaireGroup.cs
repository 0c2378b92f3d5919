/*
 * Link row tying one questionnaire group to a consultation type, loaded into the parent's group
 * list by ConsultationTypeId.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationTypeQuestionnaireGroup : IGuidPrimaryKey, ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid ConsultationTypeId { get; set; }
        public Guid QuestionnaireGroupId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
