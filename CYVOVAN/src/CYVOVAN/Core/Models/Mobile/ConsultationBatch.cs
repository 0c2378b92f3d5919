/*
 * Holds one consultation batch as a SQLite row, linked to its batch type, site, QA process and
 * current workflow only by plain id columns, with no cascade attributes, so related rows are
 * loaded separately by id.
 */
using Torretec.Interfaces;
using System;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationBatch : IGuidPrimaryKey, ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }

        public DateTime Datestamp { get; set; }

        public string ChangedBy { get; set; }

        public Guid ConsultationBatchTypeId { get; set; }
         
        public Guid? SiteId { get; set; }

        public Guid? CreatedById { get; set; }

        public DateTime CreatedDate { get; set; }

        public string BatchPeriod { get; set; }

        public Guid QAProcessId { get; set; }

        public Guid? BatchWorkflowId { get; set; }

        /// <summary>
        /// Comma-separated ids of the workflows the batch has been through, in order.
        /// </summary>
        public string WorkflowIds { get; set; }

        public string BatchNumber { get; set; }

        public Guid? QAProcessInvoiceId { get; set; }

        public bool ServerCreated { get; set; }

        /// <summary>
        /// Ignored by SQLite, as is the next list, so both are null on any instance read back from
        /// the table until code fills them.
        /// </summary>
        [SQLite.Ignore] public List<QuestionnaireGroupAnswer> QuestionnaireGroupAnswers { get; set; }


         [SQLite.Ignore] public List<Guid> PatientInThisSessionIds { get; set; }

        public bool IsNewBatch { get; set; }
    }
}
