/*
 * A SQLite row for one patient modality, keyed by a Guid and synced through the Torretec
 * interfaces; most readings and flags are plain columns, filled in when an EcDtbRecord is saved.
 */
using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// A modality (ModalityId, see ModalityTypes) of a patient with its latest readings and billing details.
    /// </summary>
    public class ApPatientmodality : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// sqlite-net keys the table on this Guid, and rows are told apart only by it.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// A ModalityTypes number (1 to 4) kept as a plain int, so no other value is refused here.
        /// </summary>
        public int ModalityId { get; set; }
        public DateTime? ReadingDate { get; set; }
        public DateTime? PerformedDate { get; set; }
        public int ReasoncodeId { get; set; }
        public string Address1 { get; set; }
        public bool RequestAdditionalCopy { get; set; }
        public string RequestAdditionalCopyTo { get; set; }
        public int BillingAddresseeId { get; set; }
        public bool BillPatient { get; set; }
        /// <summary>
        /// Pressure and glucose readings are stored as text, so nothing here checks that they are
        /// numbers.
        /// </summary>
        public string BloodPressureRight { get; set; }
        public string BloodPressureLeft { get; set; }
        public string GlucoseReading { get; set; }
        public bool Zei { get; set; }
        public bool IS_ZEROENCOUNTER { get; set; }
        public DateTime? DateToRepresent { get; set; }
        public bool IS_FAILEDCHECK { get; set; }
        public int? StresstestGrade { get; set; }
        public string StresstestResult { get; set; }
        public string Followupevents { get; set; }
        public bool ClosedInvoice { get; set; }
        public bool ServerCreated { get; set; }
    }
}
