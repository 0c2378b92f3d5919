/*
 * Defines a learner row for sqlite-net that links optionally to a grade and a school by Guid and
 * also stores their names, along with a class, a family code and an email-verified flag.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Learner : IGuidPrimaryKey, ISyncTable
    {
        public Learner()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }
        /// <summary>
        /// GradeId and SchoolId are nullable, so a learner can be saved before either is known.
        /// </summary>
        public Guid? GradeId { get; set; }
        public string Class { get; set; }
        public Guid? SchoolId { get; set; }
        public string FamilyCode { get; set; }
        public bool? EmailVerified { get; set; }
        /// <summary>
        /// SchoolName and GradeName are ordinary columns, so they are saved with the row and are
        /// not looked up from the ids.
        /// </summary>
        public string SchoolName { get; set; }
        public string GradeName { get; set; }

        public bool ServerCreated { get; set; }

    }
}
