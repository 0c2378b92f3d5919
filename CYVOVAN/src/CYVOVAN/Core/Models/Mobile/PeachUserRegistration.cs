/*
 * Defines a card registration record for sqlite-net tied to a user Guid, holding the registration
 * and checkout ids, card details, customer IP and country, device, OS and SDK text, the raw result
 * JSON with its code, and success and default flags.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PeachUserRegistration : IGuidPrimaryKey, ISyncTable
    {
        public PeachUserRegistration()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }

        public Guid ChangedBy { get; set; }
        public Guid UserId { get; set; }
        public string RegistrationId { get; set; }
        /// <summary>
        /// Last4Digits and Bin are strings, so any leading zeros stay as typed.
        /// </summary>
        public string Last4Digits { get; set; }
        public string CardHolder { get; set; }
        /// <summary>
        /// Nullable, so a registration without an expiry stores NULL.
        /// </summary>
        public DateTime? CardExpiryDate { get; set; }
        public string Bin { get; set; }
        public string BinCountry { get; set; }
        public string CustomerIP { get; set; }
        public string CustomerIPCountry { get; set; }
        public string Device { get; set; }
        public string OS { get; set; }
        public string SDKVersion { get; set; }
        public string CheckoutId { get; set; }
        /// <summary>
        /// Stored as one text column and not parsed by this class.
        /// </summary>
        public string ResultJson { get; set; }
        public string ResultCode { get; set; }
        public string ResultCodeDescription { get; set; }
        /// <summary>
        /// RegistrationSuccess and IsDefault are nullable bools, so each can be true, false or
        /// unset.
        /// </summary>
        public bool? RegistrationSuccess { get; set; }

        public bool? IsDefault { get; set; }

        public bool ServerCreated { get; set; }

    }
}
