using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// An X-ray taken of a wound; Summary is copied from Notes when it is saved.
    /// </summary>
    public class WoundcareXray : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid WoundcareWoundId { get; set; }
        public Guid WoundcareLocationId { get; set; }
        public string Notes { get; set; }
        public string Summary { get; set; }
        public bool ServerCreated { get; set; }
    }
}
