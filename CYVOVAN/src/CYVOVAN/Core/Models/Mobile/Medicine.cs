using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced medicine row; a null MedicineCategoryId means the medicine has no category.
    /// </summary>
    public class Medicine : IGuidPrimaryKey, ISyncTable
    {
        public Medicine()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }
        public Guid? MedicineCategoryId { get; set; }

        /// <summary>
        /// The medicine's code in the server's medicine list (batch downloads match on it).
        /// </summary>
        public string MedicineId { get; set; }

        public bool ServerCreated { get; set; }

    }
}
