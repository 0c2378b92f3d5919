namespace Repository
{
    /// <summary>
    /// Steps of the questionnaire workflow, compared as ints with WorkFlowId; numbered apart from the
    /// consultation statuses (WorkFlows, WorkflowStatus), so that no status counts as a step.
    /// </summary>
    public enum QuestionnaireWorkflow
    {
        E_Consent = 101,
        InitialSurveys = 102,
        ConsultationForm = 103,
        NEXTSurvey = 104,
        InClinicSign = 105,
        DigitalSign = 106,
        Payment = 107,
        Invoice = 108,
        AdditionalServices = 109,
        Certificates = 110,
        LinkedReferral = 111,
        ConfirmationSummary = 112,
        DynamicSurvey = 113
    }
}
