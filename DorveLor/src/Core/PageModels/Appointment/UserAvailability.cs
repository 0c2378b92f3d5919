using System;
using SQLite;

namespace DorveLor.Core.PageModels.Appointment
{
    /// <summary>
    /// A user's availability at a point in time, as sent by api/users/{id}/availability.
    /// </summary>
    public class UserAvailability
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public DateTime Datestamp { get; set; }
        public int Available { get; set; }
    }
}
