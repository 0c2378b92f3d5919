using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// The ITU form of a patient, one per patient (InputPatientId holds the patient id as text).
    /// </summary>
    public class EcItuRecord : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid? PracticeId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime InputDate { get; set; }
        public string InputPatientId { get; set; }
        public string InputPatientNumber { get; set; }
        public string InputFirstName { get; set; }
        public string InputLastName { get; set; }
        public string InputAddress1 { get; set; }
        public string InputGender { get; set; }
        public string InputIdType { get; set; }
        public string InputTitle { get; set; }
        public int? InputTitleId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
