/*
 * Holds one scheduled booking as a SQLite row keyed by a Guid, with the person's name, birth date
 * and contact number, the slot's start and end, and ids for consultation, party, facility and app.
 * Properties marked SQLite.Ignore are not stored: two are datestamps and FriendlyConsultationType
 * is a label, all kept only in memory, and the rest are computed from the stored fields for
 * display.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ScheduledBooking : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Status values of a booking.
        /// </summary>
        public static class BookingStatusEnum
        {
            /// <summary>
            /// Compared with the int Status below, so a booking with Status 1 is booked; no other
            /// value is named here.
            /// </summary>
            public const int Booked = 1;
        }

        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid? ConsultationTypeId { get; set; }
        public Guid? PartyId { get; set; }
        public string ChangedBy { get; set; }

        /// <summary>
        /// An int here, while the sibling models use a byte.
        /// </summary>
        public int Status { get; set; }
        public Guid? QuestionnaireGroupAnswerId { get; set; }
        public Guid? AppId { get; set; }
        public Guid? ConsultationId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? DOB { get; set; }
        public string ContactNumber { get; set; }

        public Guid? FacilityId { get; set; }

        public string IdentificationNo { get; set; }

        public bool? OpenPatient { get; set; }

        public string PublicIdentifier { get; set; }

        /// <summary>
        /// Days the booking may fall on and the slot length in minutes, used to fetch the free
        /// time slots.
        /// </summary>
        public DateTime? DateStart { get; set; }
        public DateTime? DateEnd { get; set; }
        public int? Duration { get; set; }

        public bool ServerCreated { get; set; }

        /// <summary>
        /// Left out of the table by SQLite.Ignore, so the value is lost when the row is saved and
        /// read back.
        /// </summary>
        [SQLite.Ignore]
        public DateTime? PatientDatestamp { get; set; }
        [SQLite.Ignore]
        public DateTime? ConsultationDatestamp { get; set; }

        /// <summary>
        /// A null part becomes empty in the concatenation, so a null FirstName and LastName "X"
        /// give " X" with a leading space.
        /// </summary>
        [SQLite.Ignore]
        public string FriendlyName => this.FirstName + " " + this.LastName;
        /// <summary>
        /// The cast throws InvalidOperationException when StartTime is null; the time is dropped,
        /// so a 14:30 start gives midnight of that day.
        /// </summary>
        [SQLite.Ignore]
        public DateTime StartDate => ((DateTime)this.StartTime).Date;
        [SQLite.Ignore]
        public string FriendlyConsultationType { get; set; }
        /// <summary>
        /// Either cast throws InvalidOperationException when StartTime or EndTime is null. The
        /// start shows day, short month, year and 24-hour time, and the end only hour and minute,
        /// so an end on another day shows no date; month names follow the current culture.
        /// </summary>
        [SQLite.Ignore]
        public string FriendlyTime => ((DateTime)this.StartTime).ToString("dd MMM yyyy HH:mm") + " - " + ((DateTime)this.EndTime).ToString("HH:mm");
        /// <summary>
        /// Null when DOB is null; otherwise day/month/year, with the slash replaced by the current
        /// culture's date separator.
        /// </summary>
        [SQLite.Ignore]
        public string FriendlyDOB => this.DOB?.ToString("dd/MM/yyyy");
    }
}
