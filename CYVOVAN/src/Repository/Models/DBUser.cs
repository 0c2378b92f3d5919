/*
 * A SQLite row for a device user, keyed by the user id and holding names, device, project,
 * organisation and app ids.
 */
using SQLite;
using System;

namespace Repository.Models
{
    /// <summary>
    /// The signed-in user of this device, one row per user id.
    /// </summary>
    public class DBUser
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DeviceId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid OrganisationId { get; set; }
        public Guid AppId { get; set; }
        public string ProfilePicSrc { get; set; }
        public string IdentificationNo { get; set; }
        /// <summary>
        /// A Guid, unlike the int values of IdentifierTypeEnum.
        /// </summary>
        public Guid IdentificationTypeId { get; set; }
        public string MobileNumber { get; set; }
        public string PublicIdentifier { get; set; }
        /// <summary>
        /// A nullable flag, so null (never set) stays distinct from false.
        /// </summary>
        public bool? MedicineDownloadAdded { get; set; }
        public bool? NewMobileDeviceRegistration { get; set; }
    }
}
