using System;
using System.Linq;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Workflow position of a consultation batch.
    /// </summary>
    public static class LifeCycle
    {
        public class BatchWorkFlow
        {
            public Guid Id { get; set; }
        }

        /// <summary>
        /// The workflow the batch is at: the last id in WorkflowIds (ids are appended as the batch
        /// moves on), or BatchWorkflowId when the list is empty. Null when neither is set.
        /// </summary>
        public static BatchWorkFlow GetBatchCurrentWorkFlow(ConsultationBatch batch)
        {
            var last = batch.WorkflowIds?.Split(',').Select(o => o.Trim()).LastOrDefault(o => o != "");
            if (last != null && Guid.TryParse(last, out var id))
                return new BatchWorkFlow { Id = id };
            if (batch.BatchWorkflowId.HasValue)
                return new BatchWorkFlow { Id = batch.BatchWorkflowId.Value };
            return null;
        }
    }
}
