/*
 * Defines a practitioner row for sqlite-net holding practice and registration numbers, an optional
 * practice Guid, qualification, study, suburb and experience text, signature data and a contact
 * number, plus an optional email-verified flag.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Practitioner : IGuidPrimaryKey, ISyncTable
    {
        public Practitioner()
        {


        }
        [PrimaryKey]
        public Guid Id { get; set; }
        public string PracticeNo { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }
        /// <summary>
        /// Nullable, so a practitioner can be stored with no practice link.
        /// </summary>
        public Guid? PracticeId { get; set; }
        public string Qualifications { get; set; }
        public string WhereStudied { get; set; }
        public string Suburb { get; set; }
        public string WorkExperience { get; set; }
        public string HPCSANumber { get; set; }
        /// <summary>
        /// Signature, SignaturePrintName and SignatureBase64Data are separate plain strings, and
        /// this class does no encoding or decoding.
        /// </summary>
        public string Signature { get; set; }
        public string SignaturePrintName { get; set; }
        public string PublicContactNumber { get; set; }
        public string SignatureBase64Data { get; set; }
        /// <summary>
        /// A nullable bool, so it is true, false or unset.
        /// </summary>
        public bool? EmailVerified { get; set; }

        public bool ServerCreated { get; set; }
    }
}
