/*
 * Turns a list of named input validator descriptions into a dictionary of RegexPattern objects
 * keyed by validator name. Each JsonInputValidator carries a regex, a message, an optional
 * placeholder, length limit and regex options, and an optional list of typed error conditions.
 * GetValidators copies these onto a RegexPattern and puts each condition into the
 * RegexPatternErrorConditions slot that matches its type. The nested types only hold data, so all
 * the logic sits in GetValidators.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Torretec.Common.Models {
    public class JsonInputValidators {
        public List<JsonInputValidator> InputValidatorList { get; set; }
        
        /// <summary>
        /// Chooses the RegexPatternErrorConditions slot a condition fills in GetValidators; each
        /// value maps to the slot of the same name.
        /// </summary>
        public enum ErrorConditionListTypes {
            Required,
            Pattern,
            MaxLength,
            Format
        }
        public class JsonInputValidatorCondition {
            public ErrorConditionListTypes Type { get; set; }
            public String Regex { get; set; }
            public String Description { get; set; }
            public String Message { get; set; }
        }
        public class JsonInputValidator {
            public String Name { get; set; }
            public String Regex { get; set; }
            public String Message { get; set; }
            public String Placeholder { get; set; }
            public int? MaxLength { get; set; }
            /// <summary>
            /// When null, nothing is copied and RegexPattern.flags keeps its default,
            /// RegexOptions.None.
            /// </summary>
            public RegexOptions? OptionFlags { get; set; }
            public List<JsonInputValidatorCondition> ErrorConditionList { get; set; }
        }

        /// <summary>
        /// Builds a new dictionary on every call with nothing cached, so changes to
        /// InputValidatorList appear on the next call.
        /// </summary>
        public Dictionary<String, RegexPattern> GetValidators() {
            var RegexPatterns = new Dictionary<String, RegexPattern>();

            // A null list gives an empty dictionary instead of an exception, as an empty list does
            // through the loop.
            if (InputValidatorList == null) return RegexPatterns;

            foreach(var JsonValidator in InputValidatorList) {
                // The validator's Message becomes the pattern's Caption; Regex is copied as it
                // stands, even when null.
                var RegexPattern = new RegexPattern {
                    Caption = JsonValidator.Message,
                    Regex = JsonValidator.Regex
                };

                if(!string.IsNullOrEmpty(JsonValidator.Placeholder)) {
                    RegexPattern.Placeholder = JsonValidator.Placeholder;
                }

                if(JsonValidator.OptionFlags != null) {
                    RegexPattern.flags = (RegexOptions)JsonValidator.OptionFlags;
                }

                if(JsonValidator.MaxLength != null) {
                    RegexPattern.MaxLength = JsonValidator.MaxLength;
                }

                // ErrorConditions stays null unless at least one condition is given, so readers
                // must check it before use.
                if(JsonValidator.ErrorConditionList != null && JsonValidator.ErrorConditionList.Count > 0) {
                    RegexPattern.ErrorConditions = new RegexPatternErrorConditions();

                    foreach (var JsonErrorCondition in JsonValidator.ErrorConditionList) {

                        // Conditions are matched by type, and a later one of the same type
                        // replaces an earlier one in its slot. For example, Required, Pattern,
                        // Required fills Required with the third entry and Pattern with the
                        // second. A Type value outside the enum matches no case and is dropped.
                        switch (JsonErrorCondition.Type) {
                            case ErrorConditionListTypes.Format:
                                RegexPattern.ErrorConditions.Format = new RegexPatternMin {
                                    Message = JsonErrorCondition.Message,
                                    Description = JsonErrorCondition.Description,
                                };
                                if (!string.IsNullOrEmpty(JsonErrorCondition.Regex)) {
                                    RegexPattern.ErrorConditions.Format.Regex = JsonErrorCondition.Regex;
                                }
                                break;

                            case ErrorConditionListTypes.MaxLength:
                                RegexPattern.ErrorConditions.MaxLength = new RegexPatternMin {
                                    Message = JsonErrorCondition.Message,
                                    Description = JsonErrorCondition.Description,
                                };
                                if (!string.IsNullOrEmpty(JsonErrorCondition.Regex)) {
                                    RegexPattern.ErrorConditions.MaxLength.Regex = JsonErrorCondition.Regex;
                                }
                                break;

                            case ErrorConditionListTypes.Pattern:
                                RegexPattern.ErrorConditions.Pattern = new RegexPatternMin {
                                    Message = JsonErrorCondition.Message,
                                    Description = JsonErrorCondition.Description,
                                };
                                if (!string.IsNullOrEmpty(JsonErrorCondition.Regex)) {
                                    RegexPattern.ErrorConditions.Pattern.Regex = JsonErrorCondition.Regex;
                                }
                                break;

                            case ErrorConditionListTypes.Required:
                                RegexPattern.ErrorConditions.Required = new RegexPatternMin {
                                    Message = JsonErrorCondition.Message,
                                    Description = JsonErrorCondition.Description,
                                };
                                if (!string.IsNullOrEmpty(JsonErrorCondition.Regex)) {
                                    RegexPattern.ErrorConditions.Required.Regex = JsonErrorCondition.Regex;
                                }
                                break;
                        }
                    }
                }

                // Dictionary.Add throws on a duplicate or null Name, so each name must be set and
                // unique, and a throw means no dictionary is returned.
                RegexPatterns.Add(JsonValidator.Name, RegexPattern);
            }

            return RegexPatterns;
        }
    }
}
