/*
 * Stored as a SQLite row keyed by Id, holding a patient's medical-aid membership: scheme id and
 * name, option code, membership number and dependant code.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace Repository.Models.DbModels
{
    public class PatientMedicalAid : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        /// <summary>
        /// Indexed so that lookups by patient do not scan the table. The value is nullable, so rows
        /// may exist without a patient.
        /// </summary>
        [Indexed]
        public Guid? PatientId { get; set; }
        public Guid? MedicalAidId { get; set; }
        public string MedicalAidName { get; set; }
        public string MedicalAidOptionCode { get; set; }
        public string MedicalAidNumber { get; set; }
        public string MedicalAidDependantCode { get; set; }
        public bool ServerCreated { get; set; }
    }
}
