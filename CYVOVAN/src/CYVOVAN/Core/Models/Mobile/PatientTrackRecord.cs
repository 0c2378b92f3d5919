using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// One tracked event of a patient: TrackElement names what was saved, TrackElementId is its id and OtherInfo holds JSON details.
    /// </summary>
    public class PatientTrackRecord : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public DateTime DateCreated { get; set; }
        public Guid OrgUserId { get; set; }
        public Guid PatientId { get; set; }
        public Guid? PracticeId { get; set; }
        public string TrackElement { get; set; }
        public Guid TrackElementId { get; set; }
        public string OtherInfo { get; set; }
        public bool ServerCreated { get; set; }
    }
}
