/*
 * Checks a value against a named regular-expression pattern plus optional length limits, and
 * builds a user-facing error text. Patterns live in a name-keyed dictionary that is filled with
 * defaults at construction and can be replaced through SetValidators. TestPattern compiles the
 * chosen pattern and, on a mismatch, finds the first failing character position by growing
 * prefixes. It then adds length errors through TestMaxLengthErrors and TestMinLengthErrors, joins
 * the messages with newlines, replaces placeholder tokens and returns a PatternValidatorResult.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Torretec.Common.Models;
using Torretec.Common.Models.Interfaces;

namespace Torretec.Common
{
    public class PatternValidator : IPatternValidator
    {
        public PatternValidator()
        {

            this.Validators = new DefaultPatterns().GetDefaults();
        }
        /// <summary>
        /// Maps pattern names to their definitions; TestPattern treats a name missing from this map
        /// as valid rather than as an error.
        /// </summary>
        public Dictionary<string, RegexPattern> Validators { get; set; }
        public void SetValidators(Dictionary<string, RegexPattern> validators)
        {
            // Replaces the whole dictionary, so any default pattern not included in the new one
            // can no longer be used.
            this.Validators = validators;
        }
        public IPatternValidatorResult TestPattern(string patternName, object objValue, int? minLength, int? maxLength)
        {
            // A null value passes without any pattern or length check.
            if (objValue == null)
            {
                return new PatternValidatorResult { IsValid = true };
            }

            string val = objValue.ToString();

            string maxLengthMessage = "";
            string minLengthMessage = "";
            string errters = "";

            if (!Validators.ContainsKey(patternName))
            {
                return new PatternValidatorResult { IsValid = true };
            }
            RegexPattern o = Validators[patternName];
            // The regex is rebuilt on every call from the pattern's text and its stored option
            // flags.
            Regex oRegEx = new Regex(o.Regex, o.flags);
            // The caller's limit only switches the check on; when present it is replaced by the
            // pattern's own MaxLength, and the same happens for the minimum below.
            if (maxLength.HasValue)
            {
                maxLength = o.MaxLength;
            }
            if (minLength.HasValue)
            {
                minLength = o.MinLength;
            }

            // A pattern may supply its own max-length message; the minimum message has no such
            // source and always falls back to the default text.
            if (o.ErrorConditions != null)
            {
                if (o.ErrorConditions.MaxLength != null)
                {
                    maxLengthMessage = o.ErrorConditions.MaxLength.Message;
                }
            }
            if (maxLength != o.MaxLength)
            {
                maxLengthMessage = "Cannot contain more than {{err.maxLength}} characters. Please reduce the number of characters in this field.";
            }

            bool isValid = oRegEx.IsMatch(val);
            // An empty string counts as a regex match, but the length checks further down can
            // still mark it invalid.
            if(val=="")
                isValid = true;
            if (!isValid)
            {


                int position = -1;

                string currString = "";

                Regex newRegEx = null;

                // Caption falls back to Message so that the branch without ErrorConditions has
                // text to report.
                if (string.IsNullOrEmpty(o.Caption))
                    o.Caption = o.Message;

                if (o.ErrorConditions != null)
                {
                    if (o.ErrorConditions.Pattern != null)
                    {
                        RegexPatternMin p1 = o.ErrorConditions.Pattern;

                        newRegEx = oRegEx;

                        // Without a regex of its own, the Pattern condition reuses the main regex
                        // to locate the failing position.
                        if (p1.Regex != null)
                        {
                            newRegEx = new Regex(p1.Regex, o.flags);
                        }

                        // Grows a prefix one character at a time and stops at the first prefix
                        // that fails, so position is that prefix's 1-based length. With ^\d*$ and
                        // "12a4", "1" and "12" match and "12a" fails, giving 3. If every prefix
                        // matches, position stays -1.
                        while (currString.Length < val.Length && position < 0)
                        {
                            currString = currString + val[currString.Length].ToString();
                            if (!newRegEx.IsMatch(currString))
                                position = currString.Length;
                        }

                        errters = p1.Message.Replace("{{err.position}}", position.ToString());
                    }

                    // needed so currPos doesn't get overwritten
                    if (position == -1)
                    {
                        // Format Condition?
                        if (o.ErrorConditions.Format != null)
                        {
                            RegexPatternMin p2 = o.ErrorConditions.Format;
                            newRegEx = oRegEx;

                            if (p2.Regex != null)
                            {
                                newRegEx = new Regex(p2.Regex, o.flags);
                            }

                            // The Format message is used only when the whole value fails the
                            // format regex.
                            if (!newRegEx.IsMatch(val))
                            {
                                errters = p2.Message;
                            }

                        }
                    }
                }
                else
                {
                    
                    while (currString.Length < val.Length && position < 0)
                    {
                        currString = currString + val[currString.Length].ToString();
                        if (!oRegEx.IsMatch(currString))
                            position = currString.Length;
                    }

                    // Here the last prefix is the whole value, which already failed, so position
                    // ends between 1 and the value's length; errters stays null when Caption is
                    // null.
                    errters = o.Caption?.Replace("{{err.position}}", position.ToString());
                }
            }




            if (maxLength.HasValue)
            {
                if (string.IsNullOrEmpty(maxLengthMessage))
                {
                    maxLengthMessage = "Cannot contain more than {{err.maxLength}} characters. Please reduce the number of characters in this field.";
                }

                // The message is filled with the limit in use, so a limit of 10 gives "Cannot
                // contain more than 10 characters...".
                maxLengthMessage = maxLengthMessage.Replace("{{err.maxLength}}", maxLength.ToString());

                // A length failure sets isValid to false even when the regex matched, and its
                // message goes after any pattern message on a new line.
                if (!TestMaxLengthErrors(maxLength, val))
                {
                    isValid = false;

                    if (!string.IsNullOrEmpty(errters))
                    {
                        errters = errters + "\n" + maxLengthMessage;
                    }
                    else
                    {
                        errters = maxLengthMessage;
                    }
                }
            }

            if (minLength.HasValue)
            {
                if (string.IsNullOrEmpty(minLengthMessage))
                {
                    minLengthMessage = "Cannot contain less than {{err.minLength}} characters. Please increase the number of characters in this field.";
                }

                minLengthMessage = minLengthMessage.Replace("{{err.minLength}}", minLength.ToString());

                if (!TestMinLengthErrors(minLength, val))
                {
                    isValid = false;

                    if (!string.IsNullOrEmpty(errters))
                    {
                        errters = errters + "\n" + minLengthMessage;
                    }
                    else
                    {
                        errters = minLengthMessage;
                    }
                }
            }


            if (!string.IsNullOrEmpty(errters))
            {
                // Any remaining label placeholder gets a generic label, because TestPattern
                // receives no field name.
                errters = errters.Replace("{{err.label}}", "The field");
            }

            return new PatternValidatorResult { IsValid = isValid, Message = errters };
        }

        /// <summary>
        /// Returns true when no limit is set or the length is within it; with a limit of 5,
        /// "abcdef" (6 characters) gives false.
        /// </summary>
        public bool TestMaxLengthErrors(int? maxLength, string val)
        {
            if (maxLength.HasValue)
            {
                return (val.Length <= maxLength.GetValueOrDefault());
            }

            return true;
        }

        /// <summary>
        /// Inclusive lower bound: with a limit of 3, "abc" passes and "ab" fails, and a null limit
        /// always passes.
        /// </summary>
        public bool TestMinLengthErrors(int? minLength, string val)
        {
            if (minLength.HasValue)
            {
                return (val.Length >= minLength.GetValueOrDefault());
            }

            return true;
        }



    }
}
