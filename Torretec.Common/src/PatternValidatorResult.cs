/*
 * Carries TestPattern's outcome: whether the value passed, plus the combined error text.
 */
using Torretec.Common.Models.Interfaces;

namespace Torretec.Common
{
    public class PatternValidatorResult : IPatternValidatorResult
    {
        public string Message { get; set; }
        public bool IsValid { get; set; }
    }
}
