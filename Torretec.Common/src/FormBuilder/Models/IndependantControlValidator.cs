namespace Torretec.Common.FormBuilder.Models
{
    /// <summary>
    /// Count of validation errors raised by controls that validate on their own, outside the form's
    /// missing-field check.
    /// </summary>
    public static class IndependantControlValidator
    {
        public static int ValidationErrorCount { get; set; }
    }
}
