using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// An appointment of a patient at a practice, optionally for a wound.
    /// </summary>
    public class Appointment : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid PatientId { get; set; }
        public Guid? PracticeId { get; set; }
        public Guid? WoundcareWoundId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
