/*
 * Patient view model holding identity, contact and display fields, with helpers that build a
 * name-and-identifier label and a search filter list; members marked SQLite.Ignore are kept out of
 * the SQLite mapping.
 */
using Repository.Models;
using System;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    [AddInotifyPropertyChangedInterface]
    public class VMPatient
    {

       
        public string ProfilePicSrcNullable { get; set; } = "person";
        [SQLite.Ignore]
        public List<string> FilterColumns { get; set; } = new List<string> { "id", "firstName", "lastName", "dob", "email", "identificationNo", "publicIdentifier" };
        public VMPatient()
        {
        }
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? Dob { get; set; }


        public string Email { get; set; }
        public string IdentificationNo { get; set; }
        public string PublicIdentifier { get; set; }
        public Guid? DefaultPracticeId { get; set; }

        public string Photo { get; set; }

        public bool OnlinePatient { get; set; }

        public string FriendlyName
        {
            get
            {
                // Builds "First Last " when either name is set, then appends " | id", and nothing
                // is trimmed. First name "Ann", no last name and id "P1" give "Ann   | P1"; only
                // an id gives " | P1"; nothing set gives an empty string.
                var display = "";
                if (!String.IsNullOrEmpty(FirstName) || !String.IsNullOrEmpty(LastName))
                    display = FirstName + " " + LastName + " ";

                if (!String.IsNullOrEmpty(PublicIdentifier))
                    display = display + " | " + PublicIdentifier;

                return display;
            }
        }

        [SQLite.Ignore]
        public string AnySearchField { get; set; }

        public List<PropertyFilters> GetFilters()
        {

            // Yields at most one filter: a Contains match on the "anySearch" column when
            // AnySearchField has text, otherwise an empty list. FilterColumns is not consulted
            // here.
            var filters = new List<PropertyFilters>();
            if (!String.IsNullOrEmpty(AnySearchField))
            {
                filters.Add(new PropertyFilters { ColumnName = "anySearch", FilterValue = AnySearchField, WhereFilterType = WhereFilterType.And, WhereExpressionType = WhereExpressionType.Contains });
            }


            return filters;
        }

        [SQLite.Ignore]
        public bool GroupSessionSignatureLoaded { get; set; }

        [SQLite.Ignore]
        public QuestionnaireGroupAnswer QuestionnaireGroupAnswer { get; set; }

    }
}
