using SQLite;
using System;

namespace Repository
{
    /// <summary>
    /// Clinic branch offered by the booking control; Active holds a StatusOptions value.
    /// </summary>
    public class Clinics
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Active { get; set; }
    }
}
