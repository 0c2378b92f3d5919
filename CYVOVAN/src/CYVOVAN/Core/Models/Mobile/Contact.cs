using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// A contact of a patient; at least one of the three flags must be set before it is saved.
    /// </summary>
    public class Contact : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public bool EmergencyContact { get; set; }
        public bool FollowUpCall { get; set; }
        public bool NdohUpdate { get; set; }
        public bool ServerCreated { get; set; }
    }
}
