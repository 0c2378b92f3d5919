/*
 * Shapes for a text input's validation: a regex with options, optional length bounds and display
 * texts, plus error conditions of four kinds. Each condition is a RegexPatternMin with its own
 * message, description and optional regex. JsonInputValidators.GetValidators fills these.
 */
using System;
using System.Text.RegularExpressions;

namespace Torretec.Common.Models {
    public class RegexPattern {
        public String Regex { get; set; }
        public int? MaxLength { get; set; }
        public int? MinLength { get; set; }
        public RegexPatternErrorConditions ErrorConditions { get; set; }
        /// <summary>
        /// Lowercase name is referenced as it stands; if never set it stays RegexOptions.None.
        /// </summary>
        public RegexOptions flags { get; set; }
        public String Caption { get; set; }
        public String Message { get; set; }
        public String Placeholder { get; set; }
    }

    public class RegexPatternErrorConditions {
        public RegexPatternMin MaxLength { get; set; }
        public RegexPatternMin Pattern { get; set; }
        public RegexPatternMin Format { get; set; }
        public RegexPatternMin Required { get; set; }
        public String Regex { get; set; }
    }

    public class RegexPatternMin {
        public String Message { get; set; }
        public String Placeholder { get; set; }
        public String Description { get; set; }
        public String Regex { get; set; }
    }
}
