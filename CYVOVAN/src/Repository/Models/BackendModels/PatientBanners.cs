/*
 * Stored as a SQLite row keyed by Id, holding a banner's text, icon, colour, optional ordering and
 * optional validity window for a patient. It also exposes a computed visibility check.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace Repository.Models.BackendModels
{
    public class PatientBanners : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public bool ServerCreated { get; set; }
        public Guid PatientId { get; set; }
        public Guid? ProjectId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string BannerText { get; set; }
        public string BannerIcon { get; set; }
        public string BannerColor { get; set; }
        public int? Sequence { get; set; }
        public DateTime DownloadDate { get; set; }

        /// <summary>
        /// Not stored as a column. It returns true only when both dates are set and today's local
        /// date lies within them, inclusive. For example, a start of yesterday and an end of today
        /// shows the banner. A null start or end makes the lifted comparison false, so the banner
        /// is hidden.
        /// </summary>
        [Ignore]
        public bool ShouldShowBanner
        {
            get
            {
                var currentDate = DateTime.Now.Date;
                if (StartDate?.Date <= currentDate && EndDate?.Date >= currentDate)
                    return true;

                return false;
            }
        }
    }
}
