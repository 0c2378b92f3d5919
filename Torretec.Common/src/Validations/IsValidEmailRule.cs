/*
 * Accepts a value when MailAddress can parse it as an email address; null and empty strings fail,
 * and non-null values that are not strings pass unchecked.
 */
using System;
using System.Net.Mail;

namespace Torretec.Common.Validations
{
    public class IsValidEmailRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            try
            {
                if (value == null) return false;
                if (value is string)
                {
                    if (string.IsNullOrEmpty(value as string))
                        return false;

                    // The object is discarded; only a FormatException from the constructor matters
                    // here.
                    var mail = new MailAddress(value as string);
                }
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
