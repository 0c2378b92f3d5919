/*
 * Device registration data: device id, project id, username and per-platform token strings, all
 * nullable.
 */
namespace Torretec.Common
{
    public class VMDeviceRegister
    {
        public string? DeviceId { get; set; }
        public int? ProjectId { get; set; }
        public string? Username { get; set; }
        public string? iOSToken { get; set; }
        public string? DroidToken { get; set; }
    }
}
