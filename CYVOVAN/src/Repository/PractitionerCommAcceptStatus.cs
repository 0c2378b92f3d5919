/*
 * Status values: practitioner dropped out is 1, timeout is 2.
 */
namespace Repository
{
    public enum PractitionerCommAcceptStatus
    {
        PractitionerDroppedOut = 1,
        TimeOut = 2
    }
}
