using System;
using SQLite;

namespace DorveLor.Core.PageModels.Appointment
{
    /// <summary>
    /// A time slot of a scheduled booking; ConsultationId is set once a consultation takes it.
    /// </summary>
    public class BookingTimeSlot
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid ScheduledBookingId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public Guid? ConsultationId { get; set; }

        /// <summary>
        /// Set when the slot was downloaded for offline use.
        /// </summary>
        public bool IsOfflineDownloaded { get; set; }
    }
}
