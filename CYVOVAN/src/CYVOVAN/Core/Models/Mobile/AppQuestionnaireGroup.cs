/*
 * Local SQLite link row enabling a questionnaire group for an app; it declares no constructor, so
 * C#'s implicit parameterless one is used when rows are read.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class AppQuestionnaireGroup : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey] 
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid AppId { get; set; }
        public Guid QuestionnaireGroupId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
