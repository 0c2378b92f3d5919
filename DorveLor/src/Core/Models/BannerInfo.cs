using SQLite;
using Repository.Models.BackendModels;

namespace DorveLor.Core.Models
{
    /// <summary>
    /// A patient's banner as sent by api/Patient/BannerInfo/{patientId}: a PatientBanners row, stored in its table,
    /// where the banner strips read it.
    /// </summary>
    [Table(nameof(PatientBanners))]
    public class BannerInfo : PatientBanners
    {
    }
}
