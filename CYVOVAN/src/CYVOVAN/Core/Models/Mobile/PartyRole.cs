/*
 * Defines a party role row for sqlite-net that links a party Guid to a role Guid and, optionally,
 * an organisation, with an Excluded flag and display names for all three.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PartyRole : IGuidPrimaryKey, ISyncTable
    {
        public PartyRole()
        {


        }
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid PartyId { get; set; }

        public Guid RoleId { get; set; }
        public Guid? OrganisationId { get; set; }
        public bool Excluded { get; set; }

        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }

        /// <summary>
        /// Selected and the three name properties have no [Ignore], so sqlite-net maps them to
        /// columns and saves them with the role row.
        /// </summary>
        public bool? Selected { get; set; }
        public string OrganisationName { get; set; }
        public string RoleName { get; set; }
        public string PartyName { get; set; }

        public bool ServerCreated { get; set; }
    }
}
