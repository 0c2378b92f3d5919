using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced medicine grouping referenced by Medicine.MedicineCategoryId.
    /// </summary>
    public class MedicineCategory : IGuidPrimaryKey, ISyncTable
    {
        public MedicineCategory()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }

        /// <summary>
        /// Category key and description of the server's medicine list (batch downloads match on both).
        /// </summary>
        public string MedicineCategoryId { get; set; }
        public string MedicineCategoryDescription { get; set; }
        public bool ServerCreated { get; set; }

    }
}
