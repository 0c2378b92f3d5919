/*
 * An id and display text pair; the empty constructor allows object initializers.
 */
using System;

namespace Repository.Models
{
    public class Lookup
    {
        public Lookup()
        {
        }

        public Lookup(Guid id, string displayText)
        {
            Id = id;
            DisplayText = displayText;
        }

        public Guid Id { get; set; }
        public string DisplayText { get; set; }
    }
}
