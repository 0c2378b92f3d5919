using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced referral type, ordered by Sequence. It lives in Referral.cs despite its class name.
    /// </summary>
    public class ReferralType : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Nullable, so unsequenced rows have no ordering value.
        /// </summary>
        public double? Sequence { get; set; }

        public byte Status { get; set; }

        public DateTime DateStamp { get; set; }

        public bool ServerCreated { get; set; }
    }
}
