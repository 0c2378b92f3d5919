/*
 * Practitioner response states for a consultation, numbered explicitly from Undefined at zero.
 */
namespace Repository
{
    public enum ConsultationPractitionerCommStatus
    {
        Undefined = 0,
        Default = 1,
        Accepted = 2,
        Rejected = 3,
        TakeOffline = 4,
        NoResponse = 5,
        FinalPractitionerNotice = 6
    }
}
