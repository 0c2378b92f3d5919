/*
 * A pattern validator keeps named RegexPattern entries and tests a value against one of them by
 * name, with optional minimum and maximum lengths. The result carries a message and a validity
 * flag.
 */
using System.Collections.Generic;

namespace Torretec.Common.Models.Interfaces
{
    public interface IPatternValidator
    {
        IPatternValidatorResult TestPattern(string patternName, object objValue, int? minLength = null, int? maxLength = null);

        void SetValidators(Dictionary<string, RegexPattern> validators);
        Dictionary<string, RegexPattern> Validators { get; set; }
    }

    public interface IPatternValidatorResult  
    {
        string Message { get; set; }
        bool IsValid { get; set; }
    }
}
