/*
 * Holds a party's subscription to an app as a SQLite row keyed by Id, with expiry settings and
 * audit fields, and with the app and party names stored next to their ids.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PartyApp : IGuidPrimaryKey, ISyncTable
    {
        #region Constructors

        /// <summary>
        /// SQLite-net builds rows through a parameterless constructor, so this one must stay public
        /// and take no arguments.
        /// </summary>
        public PartyApp()
        {
        }

        #endregion Constructors
        #region Database Fields

        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid AppId { get; set; }

        public Guid PartyId { get; set; }

        /// <summary>
        /// Both fields are nullable, so a row can have no expiry date and no rule for what happens
        /// when it expires.
        /// </summary>
        public DateTime? SubscriptionExpiryDate { get; set; }
        public bool? DenyAccessOnSubscriptionExpiry { get; set; }

        public Guid ChangedById { get; set; }

        public DateTime? Datestamp { get; set; }
        public byte? Status { get; set; }
        public bool? Selected { get; set; }

        public string AppName { get; set; }
        public string NameShort { get; set; }
        public string Description { get; set; }
        public string BaseAddress { get; set; }
        public bool? IsSubscribable { get; set; }


        public string OrganisationName { get; set; }
        public string PersonName { get; set; }
        public bool ServerCreated { get; set; }

        #endregion Database Fields
    }
}
