/*
 * Passes only string values that contain a non-whitespace character; null and non-string values
 * fail.
 */
namespace Torretec.Common.Validations
{
    public class IsNotNullOrEmptyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            if (value == null) return false;
            return !string.IsNullOrWhiteSpace(value as string);
        }
    }
}
