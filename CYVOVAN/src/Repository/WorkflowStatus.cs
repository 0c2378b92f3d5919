namespace Repository
{
    /// <summary>
    /// Consultation status ids as compared with WorkFlowId/StatusId. Completed and WorkListComplete (8),
    /// Cancelled and WorkListCancelled (9) match WorkFlows; the other numbers are only kept distinct.
    /// </summary>
    public enum WorkflowStatus
    {
        Pending = 1,
        Waiting = 2,
        WaitingForPractitioner = 3,
        VideoCall = 4,
        RequestPractitioner = 5,
        Queued = 6,
        CheckedIn = 7,
        Completed = 8,
        Cancelled = 9,
        Declined = 10,
        ActionRequired = 11,
        WorkListComplete = 8,
        WorkListCancelled = 9,
        VaccinationSearchCreate = 14
    }
}
