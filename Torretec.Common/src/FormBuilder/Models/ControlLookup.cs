namespace Torretec.Common.FormBuilder.Models
{
    /// <summary>
    /// One option of a picker, radio group, checkbox list or search: Id is the stored value and
    /// DisplayText what the user sees.
    /// </summary>
    public class ControlLookup
    {
        public ControlLookup()
        {
        }

        public ControlLookup(string id, string displayText, bool isChecked = false)
        {
            Id = id;
            DisplayText = displayText;
            Checked = isChecked;
        }

        public ControlLookup(string id, string displayText, string detailText, bool isChecked)
            : this(id, displayText, isChecked)
        {
            DetailText = detailText;
        }

        public string Id { get; set; }

        public string DisplayText { get; set; }

        public string DetailText { get; set; }

        public string Header { get; set; }

        public string ImageSrc { get; set; }

        public string ValueForVisible { get; set; }

        public bool Checked { get; set; }

        public object UserData { get; set; }

        /// <summary>
        /// The row is a category heading rather than an option.
        /// </summary>
        public bool IsCategory { get; set; }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
