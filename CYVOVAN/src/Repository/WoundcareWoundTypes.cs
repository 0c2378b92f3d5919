/*
 * Wound type ids for wound care, numbered from 1.
 */
namespace Repository
{
    public enum WoundcareWoundTypes
    {
        Abscess = 1,
        Burns = 2,
        SurgicalWound = 3
    }
}
