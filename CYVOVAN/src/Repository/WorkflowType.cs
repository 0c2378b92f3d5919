/*
 * Workflow type ids: a completed consultation, or one flagged for virtual consultation.
 */
namespace Repository
{
    public enum WorkflowType
    {
        ConsultationCompleted = 1,
        FlaggedForVirtualConsultation = 2
    }
}
