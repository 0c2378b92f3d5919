/*
 * Overrides a role's questionnaire group access for one workflow, as a SQLite row keyed by a Guid,
 * with ReadOnly and Hidden flags.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class RoleQuestionnaireGroupOverrideWorkflow : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid RoleQuestionnaireGroupId { get; set; }
        /// <summary>
        /// An int, the same type as Workflow's key, and not a Guid like the other ids.
        /// </summary>
        public int WorkflowId { get; set; }
        /// <summary>
        /// Nullable bools, so each override may be true, false or unset.
        /// </summary>
        public bool? ReadOnly { get; set; }
        public bool? Hidden { get; set; }

        public bool ServerCreated { get; set; }

    }
}
