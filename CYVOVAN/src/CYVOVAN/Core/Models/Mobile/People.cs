/*
 * Defines two SQLite-mapped record types for the mobile store: a permission grant that ties a
 * permission and its rights to an organisation and optionally a user, and a person record holding
 * identity, contact and practice links. Properties marked Ignore live only in memory and are not
 * stored as table columns.
 */
using System;
using System.Collections.Generic;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// UserId is nullable, so a row can carry a permission and its rights for an organisation with
    /// no user set.
    /// </summary>
    public class PermissionWithRights
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Repository.PermissionList Permission { get; set; }
        public Repository.PermissionRights Rights { get; set; }
        public Guid OrganisationId { get; set; }
        public Guid? UserId { get; set; }
    }

    [AddInotifyPropertyChangedInterface]
    public class Person : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// Falls back to the literal "person" when ProfilePicSrc is null or empty, so the result is
        /// never empty; for example, ProfilePicSrc "" yields "person".
        /// </summary>
        public string ProfilePicSrcNullable => string.IsNullOrEmpty(ProfilePicSrc) ? "person" : ProfilePicSrc;
        /// <summary>
        /// SQLite skips Ignore properties, so this list is null after a load until code fills it.
        /// </summary>
        [Ignore]
        public List<QuestionnaireGroup> Questionnaires { get; set; }
        public Guid? ProjectId { get; set; }
        public Guid ChangedById { get; set; }
        public Guid? PractitionerId { get; set; }
        public Guid? PracticeId { get; set; }
        public Guid? MasterPartyId { get; set; }
        public DateTime? LastConsultationDate { get; set; }

        /// <summary>
        /// Not a column; only PractitionerId is persisted, so this text is lost on reload.
        /// </summary>
        [Ignore]
        public string Practitioner { get; set; }
        public bool? PrimaryMemberCardLoaded { get; set; }
        public bool? Payer { get; set; }

        /// <summary>
        /// C# concatenation turns a null part into an empty string, so FirstName "Ann" with
        /// LastName null gives "Ann " with a trailing space.
        /// </summary>
        [Ignore]
        public string FriendlyName => FirstName + " " + LastName;

        public Guid? PatientFamilyId { get; set; }
        public bool? IsPractitioner { get; set; }
        public bool IsPatient { get; set; }

        [Ignore]
        public string FriendlyNameWithDOB
        {
            get
            {
                // Null and DateTime.MinValue both count as no birth date; otherwise the name "Ann
                // Lee" with DOB 4 March 2001 gives "Ann Lee (04 03 2001)".
                if (DOB == null || DOB == DateTime.MinValue)
                    return FriendlyName;
                else
                    return FriendlyName + " (" + DOB?.ToString("dd MM yyyy") + ")";
            }
        }
        public Person()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? DOB { get; set; }
        public string IdentificationNo { get; set; }
        public Guid? IdentificationTypeId { get; set; }
        public int? CountryOfIssue { get; set; }

        public string SkypeName { get; set; }
        public Guid? Gender { get; set; }
        public string Occupation { get; set; }
        public Guid? Race { get; set; }
        public string Barcode { get; set; }
        public string Photo { get; set; }
        public string ProfilePicSrc { get; set; }
        public string PublicIdentifier { get; set; }
        public Guid? TitleId { get; set; }
        public int? Age { get; set; }
        public Guid? Nationality { get; set; }
        public Guid? ContactDetailTypeId { get; set; }
        public string ContactNumber { get; set; }
        public string Email { get; set; }
        public string MobileNumber { get; set; }
        public string AlternativeNumber { get; set; }
        public string DisplayName { get; set; }
        public bool? Selected { get; set; }
        public bool? IsUser { get; set; }
        public bool? Invite { get; set; }
        public Guid? HomeLanguageId { get; set; }
        public Guid? EmailUserId { get; set; }
        public bool ServerCreated { get; set; }
        public Guid? NoIdentificationTypeId { get; set; }
    }
}
