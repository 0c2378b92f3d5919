/*
 * Links a role to a questionnaire group as a SQLite row keyed by a Guid, holding Rights, Read and
 * Update flags and text copies of the category and group names.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class RoleQuestionnaireGroup : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public Guid RoleId { get; set; }
        public Guid QuestionnaireGroupId { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }

        /// <summary>
        /// Nullable int, so a row may carry no rights value.
        /// </summary>
        public int? Rights { get; set; }
        public bool? Selected { get; set; }
        public string QuestionnaireCategoryName { get; set; }
        public string QuestionnaireGroupName { get; set; }
        /// <summary>
        /// Read and Update are nullable bools, so each is true, false or unset, and they are stored
        /// apart from Rights.
        /// </summary>
        public bool? Read { get; set; }
        public bool? Update { get; set; }

        public bool ServerCreated { get; set; }
    }
}
