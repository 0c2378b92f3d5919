/*
 * Local SQLite row for a booking, holding the patient's details, the practice, the consultation
 * date and type, links to a consultation and a profile, and the booking's state.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Booking : IGuidPrimaryKey, ISyncTable
    {
        public Booking()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte? Status { get; set; }
        public DateTime? Datestamp { get; set; }
        public Guid? ChangedById { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? DOB { get; set; }
        public string IdentificationNo { get; set; }
        public Guid? IdentificationTypeId { get; set; }
        public string ContactNumber { get; set; }
        public Guid? PartyId { get; set; }
        public Guid? PracticeId { get; set; }
        public DateTime? ConsultationDate { get; set; }
        public Guid? ConsultationTypeId { get; set; }
        public Guid? ConsultationId { get; set; }
        public Guid? ProfileId { get; set; }
        /// <summary>
        /// By default SQLite-net stores enum values as integers; a NULL column leaves BookingState
        /// null.
        /// </summary>
        public Repository.BookingStates? BookingState { get; set; }
        /// <summary>
        /// Stored as text rather than DateTime, so any parsing is left to the code that reads it.
        /// </summary>
        public string VideoPatientRoomLeftAtUTC { get; set; }
        public bool ServerCreated { get; set; }
    }
}
