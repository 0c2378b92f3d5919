/*
 * Local SQLite link row enabling a questionnaire category for an app; it holds only the two ids
 * plus the shared status, datestamp, changed-by and server-created columns.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class AppQuestionnaireCategory : IGuidPrimaryKey, ISyncTable
    {
        public AppQuestionnaireCategory()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid AppId { get; set; }
        public Guid QuestionnaireCategoryId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
