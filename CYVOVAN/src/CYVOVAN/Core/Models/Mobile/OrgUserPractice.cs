using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Links the signed-in user to a practice; Default marks the user's default link for that practice.
    /// </summary>
    public class OrgUserPractice : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid? PracticeId { get; set; }
        public Guid OrgUserId { get; set; }
        public bool Default { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
        public bool? HasMedicoNumber { get; set; }
        public bool ServerCreated { get; set; }
    }
}
