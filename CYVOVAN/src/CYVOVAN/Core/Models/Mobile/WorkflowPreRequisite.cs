/*
 * Names one workflow as a prerequisite within a consultation batch type QA process batch workflow,
 * as a SQLite row keyed by a Guid.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class WorkflowPreRequisite : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid ConsultationBatchTypeQAProcessBatchWorkflowId { get; set; }
        /// <summary>
        /// A Guid here, unlike the int key of Workflow.
        /// </summary>
        public Guid WorkflowId { get; set; }

        public bool ServerCreated { get; set; }
    }
}
