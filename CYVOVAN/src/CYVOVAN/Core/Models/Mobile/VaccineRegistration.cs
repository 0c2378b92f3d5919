/*
 * Plain JSON shape with no SQLite key attribute, unlike the synced model rows; almost every field
 * stays text as read from the code.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Registration read from a patient's QR code (JSON).
    /// </summary>
    public class VaccineRegistration
    {
        public string UniqueId { get; set; }
        /// <summary>
        /// The only non-string member; it stays null when no patient id is given.
        /// </summary>
        public Guid? PatientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string IdType { get; set; }
        public string IdNumber { get; set; }
        public string Gender { get; set; }
        /// <summary>
        /// Kept as text; no date parsing happens here.
        /// </summary>
        public string DateOfBirth { get; set; }
        public string EmailAddress { get; set; }
        public string MobileNumber { get; set; }
        public string Suburb { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public string MedicalAidScheme { get; set; }
        public string MedicalAidPlan { get; set; }
        public string MedicalAidNumber { get; set; }
        public string MedicalAidDependantCode { get; set; }
    }
}
