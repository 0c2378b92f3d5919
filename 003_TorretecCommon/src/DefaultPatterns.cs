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
            return new Dictionary<string, RegexPattern>
            {
                { "AlphaCharactersOnly", new RegexPattern { Regex = @"^[\p{L} '\-]*$", Message = "May contain letters only." } },
                { "Numeric", new RegexPattern { Regex = @"^[0-9]*$", Message = "May contain digits only." } },
                { "Decimal", new RegexPattern { Regex = @"^-?[0-9]*([.,][0-9]*)?$", Message = "Must be a number." } },
                { "EmailAddress", new RegexPattern { Regex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$", Message = "Must be a valid email address." } },
                { "MobileNumber", new RegexPattern { Regex = @"^\+?[0-9]*$", MinLength = 10, MaxLength = 15, Message = "Must be a valid mobile number." } },
            };
        }
    }
}
