/*
 * Exposes a settable IsValid flag for objects that carry a validation state.
 */
namespace Torretec.Common.Validations
{
    public interface IValidity
    {
        bool IsValid { get; set; }
    }
}
