/*
 * Links a role to a questionnaire category as a SQLite row keyed by a Guid, with a Selected flag
 * and a copy of the category's name.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class RoleQuestionnaireCategory : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public Guid RoleId { get; set; }
        public Guid QuestionnaireCategoryId { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        /// <summary>
        /// Nullable, so it can be true, false or unset.
        /// </summary>
        public bool? Selected { get; set; }
        /// <summary>
        /// A stored copy of the name; nothing in this class keeps it in step with the category row.
        /// </summary>
        public string QuestionnaireCategoryName { get; set; }

        public bool ServerCreated { get; set; }




    }
}
