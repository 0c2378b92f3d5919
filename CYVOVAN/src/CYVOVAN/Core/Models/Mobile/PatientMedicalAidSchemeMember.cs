/*
 * Defines a member row for sqlite-net under a patient medical aid scheme, tying a patient Guid to
 * that scheme record with an optional member type and dependant number.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PatientMedicalAidSchemeMember : IGuidPrimaryKey, ISyncTable
    {
        public PatientMedicalAidSchemeMember()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid PatientMedicalAidSchemeId { get; set; }

        public Guid PatientId { get; set; }
        /// <summary>
        /// MemeberType and DependantNumber are nullable bytes, so each holds 0 to 255 or NULL.
        /// </summary>
        public byte? MemeberType { get; set; }
        public byte? DependantNumber { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }

        public bool ServerCreated { get; set; }

    }
}
