/*
 * Lists one workflow available under a consultation type workflow. ConsultationTypeWorkflowId
 * joins it to the parent, and AvailableWorkflowId is an int like the parent's WorkflowId.
 */
using Torretec.Interfaces;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationTypeWorkflowAvailability : IGuidPrimaryKey , ISyncTable
    {
        public ConsultationTypeWorkflowAvailability()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid ConsultationTypeWorkflowId { get; set; }

        public int AvailableWorkflowId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
