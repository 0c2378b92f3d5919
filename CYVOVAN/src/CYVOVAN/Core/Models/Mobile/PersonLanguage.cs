/*
 * Defines a row for sqlite-net linking a person Guid to a language Guid, with free text for
 * another language, and a default flag, a selected flag and a language name that are all optional.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PersonLanguage : IGuidPrimaryKey, ISyncTable
    {
        public PersonLanguage()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }
        public Guid PersonId { get; set; }
        public Guid LanguageId { get; set; }
        /// <summary>
        /// OtherLanguage is an ordinary string, and the class does not tie it to any LanguageId
        /// value.
        /// </summary>
        public string OtherLanguage { get; set; }
        public bool? IsDefault { get; set; }

        /// <summary>
        /// Selected and LanguageName have no [Ignore], so sqlite-net saves them as columns of the
        /// row.
        /// </summary>
        public bool? Selected { get; set; }
        public string LanguageName { get; set; }

        public bool ServerCreated { get; set; }

    }
}
