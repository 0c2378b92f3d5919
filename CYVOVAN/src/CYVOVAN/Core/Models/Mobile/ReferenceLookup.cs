namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// One value of a reference list (for example a title), keyed by ReferenceId.
    /// </summary>
    public class ReferenceLookup
    {
        public int ReferenceId { get; set; }
        public string Value { get; set; }
    }
}
