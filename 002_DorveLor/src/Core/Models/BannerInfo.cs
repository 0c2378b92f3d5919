using System;
using SQLite;

namespace DorveLor.Core.Models
{
    /// <summary>
    /// A patient's banner as sent by api/Patient/BannerInfo/{patientId}, stored as received.
    /// </summary>
    public class BannerInfo
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid PatientId { get; set; }
        public Guid? ProjectId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string BannerText { get; set; }
        public string BannerIcon { get; set; }
        public string BannerColor { get; set; }
        public int? Sequence { get; set; }
    }
}
