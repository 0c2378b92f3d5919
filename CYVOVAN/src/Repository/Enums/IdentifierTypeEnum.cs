/*
 * Identifier types, with an extension that gives each one's int value.
 */
namespace Repository.Enums
{
    public enum IdentifierTypeEnum
    {
        HealthCareClient = 1,
        Medicare = 2
    }

    public static class IdentifierTypeEnumExtensions
    {
        /// <summary>
        /// Casts to the underlying number; Medicare gives 2.
        /// </summary>
        public static int ToIntIdentifier(this IdentifierTypeEnum t)
        {
            return (int)t;
        }
    }
}
