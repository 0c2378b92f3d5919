using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// The documentation cover form of a patient; its Input fields update the patient when it is saved. Yes/no fields hold "TRUE" or another text.
    /// </summary>
    public class EcDocCoverRecord : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid InputPatientId { get; set; }
        public string InputPatientNumber { get; set; }
        public string InputFirstName { get; set; }
        public string InputLastName { get; set; }
        public string InputAddress1 { get; set; }
        public int? InputTitleId { get; set; }
        public Guid? InputSex { get; set; }
        public string InputRequestAdditionalCopy { get; set; }
        public string InputBillPatient { get; set; }
        public string InputReceiveDocAndBilling { get; set; }
        public string InputPatientReceivesCopy { get; set; }
        public bool ServerCreated { get; set; }
    }
}
