/*
 * Validates a password against rules fetched by name from an IPatternValidator resolved from the
 * FreshTinyIoC container. Check first requires the lowercase, uppercase and numeric patterns to
 * all match. It then rejects the password when the repeat, sequence or restricted-words pattern
 * matches, and stores a message for the first rule that fails. If no validator could be resolved,
 * every value passes.
 */
using System;
using FreshTinyIoC;
using Torretec.Common.Models;
using Torretec.Common.Models.Interfaces;
using Torretec.Common.Validations;
using Newtonsoft.Json;

namespace DorveLor.Core.Controls.Models
{
    public class PasswordValidation<T> : IValidationRule<T>
    {
        /// <summary>
        /// Because of nameof, each key's value equals its own name, and these strings are the
        /// pattern names passed to TestPattern.
        /// </summary>
        public const string PasswordValidateUCase = nameof(PasswordValidateUCase);
        public const string PasswordValidateLCase = nameof(PasswordValidateLCase);
        public const string PasswordValidateNumeric = nameof(PasswordValidateNumeric);
        public const string PasswordValidateSpecial = nameof(PasswordValidateSpecial);
        public const string PasswordValidateRepeat = nameof(PasswordValidateRepeat);
        public const string PasswordValidateSequence = nameof(PasswordValidateSequence);
        public const string PasswordValidateRestrictedWords = nameof(PasswordValidateRestrictedWords);

        private IPatternValidator _patternValidator;
        public PasswordValidation()
        {
            try
            {
                _patternValidator =
                    FreshTinyIoCContainer.Current.Resolve<IPatternValidator>();
            }
            catch
            {
                // A failed resolve leaves the field null, which Check treats as accept-all.
                _patternValidator = null;
            }
        }
        public string ValidationMessage { get; set; }
        public bool Check(T val)
        {
            if (_patternValidator == null)
                return true;
            else
            if (val == null)
                return false;
            else
            {
                string passwordToValidate = (val as string);

                if (passwordToValidate == null)
                {
                    return false;
                }
                else
                {
                    int _countPasswordComplexity = 0;

                    var _lCase = _patternValidator.TestPattern(PasswordValidateLCase, passwordToValidate);
                    if (_lCase.IsValid)
                        _countPasswordComplexity++;


                    var _uCase = _patternValidator.TestPattern(PasswordValidateUCase, passwordToValidate);
                    if (_uCase.IsValid)
                        _countPasswordComplexity++;


                    var _numeric = _patternValidator.TestPattern(PasswordValidateNumeric, passwordToValidate);
                    if (_numeric.IsValid)
                        _countPasswordComplexity++;


                    // All three character classes must match. "abcDEF" matches lowercase and
                    // uppercase only, so the count is 2 and the password fails here.
                    if (_countPasswordComplexity < 3)
                    {
                        ValidationMessage = "Passwords are required to be complex.Passwords should contain the following character types: Uppercase(A - Z), Lowercase(a - z), Numbers(0 - 9)";
                        return false;
                    }

                    var _repeat = _patternValidator.TestPattern(PasswordValidateRepeat, passwordToValidate);
                    // For these rules IsValid means the forbidden pattern was found, so a match
                    // rejects the password.
                    if (_repeat.IsValid)
                    {
                        ValidationMessage = "Passwords are not allowed to contain characters repeated more than three (3) times, such as xxx or 111.";
                        return false;
                    }

                    var _sequence = _patternValidator.TestPattern(PasswordValidateSequence, passwordToValidate);
                    if (_sequence.IsValid)
                    {
                        ValidationMessage = "Passwords are not allowed to contain 3 numbers in sequence, such as 123 or 321.";
                        return false;
                    }

                    // Restricted words are tested on the lowercased password, so the casing of the
                    // input does not avoid a match.
                    var _restricted = _patternValidator.TestPattern(PasswordValidateRestrictedWords, passwordToValidate.ToString().ToLower());

                    if (_restricted.IsValid)
                    {
                        ValidationMessage = "Passwords are not allowed to contain restricted words.";
                        return false;
                    }

                    // A pass leaves ValidationMessage as it was after any earlier failed check.
                    return true;
                }
            }
        }
    }

}
