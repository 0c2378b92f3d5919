/*
 * Attaches a batch workflow and its icon URL to one batch-type QA process row, whose Id it keeps
 * in ConsultationBatchTypeQAProcessId.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationBatchTypeQAProcessBatchWorkflow : IGuidPrimaryKey, ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid ConsultationBatchTypeQAProcessId { get; set; }
        public Guid BatchWorkflowId { get; set; }
        public string IconUrl { get; set; }
         public bool ServerCreated { get; set; }

        /// <summary>
        /// Prerequisites link back through their ConsultationBatchTypeQAProcessBatchWorkflowId and
        /// are read, inserted and deleted with this row by the cascade calls.
        /// </summary>
        [OneToMany("ConsultationBatchTypeQAProcessBatchWorkflowId", CascadeOperations = CascadeOperation.All)]
        public List<WorkflowPreRequisite> WorkflowPreRequisites { get; set; }
    }
}
