/*
 * Places one workflow, by int id, into a consultation type with an optional sort order. It carries
 * three related sets: the workflow itself, availability rows and role rows, each loaded and saved
 * with it by the cascade calls.
 */
using Torretec.Interfaces;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationTypeWorkflow : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationTypeWorkflow()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }

        public Guid ConsultationTypeId { get; set; }

        public int WorkflowId { get; set; }
        public double? SortOrder { get; set; }
         public bool ServerCreated { get; set; }

        /// <summary>
        /// The OneToOne keys on this row's own int WorkflowId, so the Workflow loaded is the one
        /// whose key equals that value. CascadeOperation.All also inserts and deletes it along with
        /// this row.
        /// </summary>
        [OneToOne("WorkflowId", CascadeOperations = CascadeOperation.All)]
        public Workflow Workflow { get; set; }

        [OneToMany("ConsultationTypeWorkflowId", CascadeOperations = CascadeOperation.All)]
        public List<ConsultationTypeWorkflowAvailability> ConsultationTypeWorkflowAvailability { get; set; }

        [OneToMany("ConsultationTypeWorkflowId", CascadeOperations = CascadeOperation.All)]
        public List<RoleConsultationTypeWorkflow> RoleConsultationTypeWorkflows { get; set; }
    }
}
