/*
 * Links a consultation batch type to a QA process, with an optional review percentage and
 * sequence. It is the middle level of a chain: the batch type finds these rows through
 * ConsultationBatchTypeId, and each row finds its batch workflows through their
 * ConsultationBatchTypeQAProcessId.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationBatchTypeQAProcess : IGuidPrimaryKey, ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid ConsultationBatchTypeId { get; set; }
        public Guid? QAProcessId { get; set; }
        public double? PercentageToReview { get; set; }
        public double? Sequence { get; set; }
         public bool ServerCreated { get; set; }

        [OneToMany("ConsultationBatchTypeQAProcessId", CascadeOperations = CascadeOperation.All)]
        public List<ConsultationBatchTypeQAProcessBatchWorkflow> ConsultationBatchTypeQAProcessBatchWorkflows { get; set; }
    }
}
