/*
 * Defines a row for sqlite-net linking a patient Guid to a medical aid scheme Guid and a member
 * number, and also storing the medical aid Guid and the names of the aid and the scheme.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PatientMedicalAidScheme : IGuidPrimaryKey, ISyncTable
    {
        public PatientMedicalAidScheme()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid MedicalAidSchemeId { get; set; }

        public Guid PatientId { get; set; }
        public string MemberNumber { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }

        /// <summary>
        /// MedicalAidId and the two names are ordinary columns saved with the row, so they keep
        /// whatever values the writer set.
        /// </summary>
        public Guid MedicalAidId { get; set; }
        public string MedicalAidName { get; set; }
        public string MedicalAidSchemeName { get; set; }

        public bool ServerCreated { get; set; }

    }
}
