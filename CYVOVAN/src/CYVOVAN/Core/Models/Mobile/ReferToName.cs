using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced name tied to a person, through PersonId, that a referral can go to.
    /// </summary>
    public class ReferToName : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid PersonId { get; set; }

        public string Name { get; set; }

        public byte Status { get; set; }

        public DateTime DateStamp { get; set; }

        /// <summary>
        /// A Guid here, unlike the string ChangedBy used in many other tables.
        /// </summary>
        public Guid ChangedBy { get; set; }

        public bool ServerCreated { get; set; }
    }
}
