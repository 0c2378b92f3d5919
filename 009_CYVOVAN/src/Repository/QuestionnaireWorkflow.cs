namespace Repository
{
    /// <summary>
    /// Steps of the questionnaire workflow, compared as ints.
    /// </summary>
    public enum QuestionnaireWorkflow
    {
        E_Consent = 1,
        InitialSurveys = 2,
        ConsultationForm = 3,
        NEXTSurvey = 4,
        InClinicSign = 5,
        DigitalSign = 6,
        Payment = 7,
        Invoice = 8,
        AdditionalServices = 9,
        Certificates = 10,
        LinkedReferral = 11,
        ConfirmationSummary = 12,
        DynamicSurvey = 13
    }
}
