/*
 * Accepts a string of at least eight characters that contains an uppercase letter and a digit; a
 * null value fails.
 */
using System;
using System.Linq;

namespace Torretec.Common.Validations
{
    public class IsPasswordValid<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }
        public bool Check(T value)
        {
            try
            {
                if (value == null) return false;
                var str = value as string;
                // For example, "Passw0rd" passes, while "password1" fails because it has no
                // uppercase letter.
                if (str.Length >= 8 && str.Any(char.IsUpper) && str.Any(char.IsDigit))
                {
                    return true;
                }
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
