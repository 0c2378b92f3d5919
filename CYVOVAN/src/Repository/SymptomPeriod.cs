/*
 * Units a symptom period can be given in, numbered from zero.
 */
namespace Repository
{
    public enum SymptomPeriod
    {
        Days,
        Weeks2,
        Months
    }
}
