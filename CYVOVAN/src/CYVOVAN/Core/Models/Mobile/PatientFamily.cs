/*
 * Maps a patient family group to a SQLite-net table, with name fields stored alongside the
 * optional link to its main member.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Groups family members; PrimaryFamilyMemberId is null until a main member is chosen.
    /// </summary>
    public class PatientFamily : IGuidPrimaryKey, ISyncTable
    {
        public PatientFamily()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }
        public Guid? PrimaryFamilyMemberId { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        /// <summary>
        /// DisplayName is stored separately from FirstName and LastName, so nothing here keeps it
        /// in step when either changes.
        /// </summary>
        public string DisplayName { get; set; }

        public bool ServerCreated { get; set; }

    }
}
