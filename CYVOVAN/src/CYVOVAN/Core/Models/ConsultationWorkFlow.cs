namespace CYVOVAN.Core.Models
{
    /// <summary>
    /// Consultation WorkFlowId values; COMPLETED is WorkFlows.Completed.
    /// </summary>
    public enum ConsultationWorkFlow
    {
        COMPLETED = 8
    }
}
