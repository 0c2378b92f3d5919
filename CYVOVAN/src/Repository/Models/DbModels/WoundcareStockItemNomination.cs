/*
 * Stored as a SQLite row keyed by Id that links one wound-care stock item to one nomination, with
 * a status byte and timestamp.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace Repository.Models.DbModels
{
    public class WoundcareStockItemNomination : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid WoundCareStockItemId { get; set; }
        public Guid NominationId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
