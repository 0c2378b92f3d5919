using System;

namespace Torretec.Common.FormBuilder.Models
{
    /// <summary>
    /// One saved instance of a repeatable form, as listed for the user to pick.
    /// </summary>
    public class ListItemDisplay
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public double? Instance { get; set; }
    }
}
