/*
 * Supplies the built-in named input patterns. Each entry pairs a regular expression with the
 * message to show, and the mobile-number entry also carries length limits. Each call to
 * GetDefaults builds a fresh dictionary, so a caller can add or replace entries without affecting
 * other callers.
 */
using System.Collections.Generic;
using Torretec.Common.Models;

namespace Torretec.Common
{
    /// <summary>
    /// The built-in input patterns, by the names controls give in TorretecControl.Pattern.
    /// </summary>
    public class DefaultPatterns
    {
        public Dictionary<string, RegexPattern> GetDefaults()
        {
            // The field patterns are anchored with ^ and $ and use *, so an empty text matches
            // them: "Decimal" accepts "-12,5" or "3." but not "1.2.3", and MobileNumber's regex
            // allows only an optional + and digits, with its 10 to 15 limits kept in MinLength and
            // MaxLength. The password patterns are unanchored and match anywhere, so "(.)\1\1"
            // matches "abxxxc".
            return new Dictionary<string, RegexPattern>
            {
                { "AlphaCharactersOnly", new RegexPattern { Regex = @"^[\p{L} '\-]*$", Message = "May contain letters only." } },
                { "Numeric", new RegexPattern { Regex = @"^[0-9]*$", Message = "May contain digits only." } },
                { "Decimal", new RegexPattern { Regex = @"^-?[0-9]*([.,][0-9]*)?$", Message = "Must be a number." } },
                { "EmailAddress", new RegexPattern { Regex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$", Message = "Must be a valid email address." } },
                { "MobileNumber", new RegexPattern { Regex = @"^\+?[0-9]*$", MinLength = 10, MaxLength = 15, Message = "Must be a valid mobile number." } },
                // The password checks (PasswordValidation): a match means the password holds the character type, or,
                // for the repeat, sequence and restricted-word checks, what it may not hold.
                { "PasswordValidateUCase", new RegexPattern { Regex = "[A-Z]", Message = "Must contain an uppercase letter (A - Z)." } },
                { "PasswordValidateLCase", new RegexPattern { Regex = "[a-z]", Message = "Must contain a lowercase letter (a - z)." } },
                { "PasswordValidateNumeric", new RegexPattern { Regex = "[0-9]", Message = "Must contain a number (0 - 9)." } },
                { "PasswordValidateSpecial", new RegexPattern { Regex = "[^A-Za-z0-9]", Message = "Must contain a special character." } },
                { "PasswordValidateRepeat", new RegexPattern { Regex = @"(.)\1\1", Message = "Passwords are not allowed to contain characters repeated more than three (3) times, such as xxx or 111." } },
                { "PasswordValidateSequence", new RegexPattern { Regex = "012|123|234|345|456|567|678|789|987|876|765|654|543|432|321|210", Message = "Passwords are not allowed to contain 3 numbers in sequence, such as 123 or 321." } },
                { "PasswordValidateRestrictedWords", new RegexPattern { Regex = "password|cyvovan", Message = "Passwords are not allowed to contain restricted words." } },
            };
        }
    }
}
