/*
 * Defines an ICD-10 code row for sqlite-net, holding a code, a short code, a name, a description,
 * an optional bill rate and an optional medicine pack link, plus a status byte, a timestamp and a
 * ChangedBy Guid.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ICD10Code : IGuidPrimaryKey, ISyncTable
    {
        public ICD10Code()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// BillRate and MedicinePackId are nullable, so a row can leave either unset and store
        /// NULL.
        /// </summary>
        public decimal? BillRate { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }
        public Guid? MedicinePackId { get; set; }
        public string ShortCode { get; set; }
        public string Name { get; set; }

        public bool ServerCreated { get; set; }

    }
}
