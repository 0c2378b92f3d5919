/*
 * A SQLite row for one modality reading form, keyed by a Guid and synced through the Torretec
 * interfaces; its nullable Input fields let a form be kept with entries left unset.
 */
using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// A reading form of a patient's modality (InputComponentId); its Input fields update that modality when it is saved. Yes/no fields hold "TRUE" or another text.
    /// </summary>
    public class EcDtbRecord : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid InputComponentId { get; set; }
        public DateTime? InputDateReadingTaken { get; set; }
        public DateTime? InputDatePerformed { get; set; }
        public int? InputReasonForDecusionId { get; set; }
        public string InputPatientAddress1 { get; set; }
        public string InputRequestAdditionalCopy { get; set; }
        public string InputReceiveDocAndBilling { get; set; }
        public string InputPatientReceivesCopy { get; set; }
        public string InputBillPatient { get; set; }
        public string InputBloodPressureRight { get; set; }
        public string InputBloodPressureLeft { get; set; }
        /// <summary>
        /// A nullable double, while ApPatientmodality keeps GlucoseReading as a string.
        /// </summary>
        public double? InputGlucoseReadingn { get; set; }
        /// <summary>
        /// A nullable bool, unlike the text yes/no fields, so it has three states: true, false and
        /// null when unset.
        /// </summary>
        public bool? InputZeroEncounter { get; set; }
        public DateTime? InputDateToRepresent { get; set; }
        public string InputCheckFailedEAP { get; set; }
        public int? InputStressTestGrade { get; set; }
        public string InputStressTestResult { get; set; }
        public string InputReferred { get; set; }
        public string InputInterventionsReferral { get; set; }
        public string InputInterventionsAlarm { get; set; }
        /// <summary>
        /// New rows made on the device set this to false, as BookingsModel does for a new booking.
        /// </summary>
        public bool ServerCreated { get; set; }
    }
}
