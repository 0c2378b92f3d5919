/*
 * Holds a value of type T with its own list of rules, and turns the rules' results into a list of
 * error messages and a validity flag. Each property raises change notifications only when its
 * value actually changes, so bound views refresh after edits and after Validate.
 */
using System.Collections.Generic;
using System.Linq;
using Torretec.Common.Validations.Base;

namespace Torretec.Common.Validations
{
    /// <inheritdoc />
    public class ValidatableObject<T> : ExtendedBindableObject, IValidity
    {

        private readonly List<IValidationRule<T>> _validations;
        public List<IValidationRule<T>> Validations
        {
            get { return _validations; }
        }


        private List<string> _errors;
        public List<string> Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                if (Equals(Errors, value))
                {
                    return;
                }
                _errors = value;
                RaisePropertyChanged(() => Errors);
                OnPropertyChanged(nameof(Errors));
            }
        }


        private T _value;

        public T Value
        {
            get { return _value; }
            set
            {
                if (Equals(_value, value))
                {
                    return;
                }
                _value = value;
                OnPropertyChanged(nameof(Value));
                RaisePropertyChanged(() => Value);
            }
        }

        private bool _isValid;

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (_isValid == value)
                {
                    return;
                }
                _isValid = value;
                OnPropertyChanged(nameof(IsValid));
                RaisePropertyChanged(() => IsValid);
            }
        }

        /// <summary>
        /// Starts valid with no errors, before any rule has run.
        /// </summary>
        public ValidatableObject()
        {
            _isValid = true;
            _errors = new List<string>();
            _validations = new List<IValidationRule<T>>();
        }


        /// <summary>
        /// The query is lazy and only runs in ToList, after the old list has been cleared.
        /// Assigning the new list always notifies, because List equality is by reference. With two
        /// rules where one fails Check, Errors gets that rule's message and IsValid becomes false.
        /// </summary>
        public bool Validate()
        {
            Errors.Clear();
            IEnumerable<string> errors = _validations.Where(v => !v.Check(Value)).Select(v => v.ValidationMessage);

            Errors = errors.ToList();
            IsValid = !Errors.Any();

            return IsValid;
        }
    }
}
