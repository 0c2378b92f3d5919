/*
 * Booking status values; only Completed, as 1, is defined.
 */
namespace Repository
{
    public enum BookingStates
    {
        Completed = 1
    }
}
