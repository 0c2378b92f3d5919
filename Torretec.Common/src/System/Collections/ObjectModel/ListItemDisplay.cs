using System;

namespace System.Collections.ObjectModel
{
    /// <summary>
    /// One saved instance of a repeatable form, as listed for the user to pick. It sits beside
    /// ObservableDictionary, the namespace both its users (003 and 002 page models) import.
    /// </summary>
    public class ListItemDisplay
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public double? Instance { get; set; }
    }
}
