/*
 * Defines one schedule entry row for sqlite-net that ties an immunisation Guid to an age and an
 * age type, with display names stored beside them.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ImmunisationSchedule : IGuidPrimaryKey, ISyncTable
    {
        public ImmunisationSchedule()
        {
        }


        [PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// A plain Guid column with no attribute linking it to another table, so only the code that
        /// writes the row keeps it matching an Immunisation Id.
        /// </summary>
        public Guid ImmunisationId { get; set; }
        /// <summary>
        /// Age is a plain int paired with the AgeType string, and this class neither checks nor
        /// converts them.
        /// </summary>
        public int Age { get; set; }
        public string AgeType { get; set; }




        public byte Status { get; set; }
        public DateTime DateStamp { get; set; }
        public string ImmunisationScheduleName { get; set; }
        public string AgeTypeName { get; set; }



        public bool ServerCreated { get; set; }
    }
}
