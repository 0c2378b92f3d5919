/*
 * Wraps one flag that reports whether a practitioner is online.
 */
namespace Repository.Models.BackendModels
{
    public class HeartbeatStatusDTO
    {
        public bool PractitionerOnline { get; set; }
    }
}
