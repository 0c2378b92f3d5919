/*
 * A rule checks a value of type T and holds a settable validation message.
 */
namespace Torretec.Common.Validations
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
