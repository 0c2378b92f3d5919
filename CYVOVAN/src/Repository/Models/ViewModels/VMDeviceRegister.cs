/*
 * Registers a device for push messages using its id, an optional project id, a username and a
 * per-platform token.
 */
namespace Repository.Models.ViewModels
{
    public class VMDeviceRegister
   {
        public string DeviceId { get; set; }
        public int? ProjectId { get; set; }
        public string Username { get; set; }
        
        public string iOSToken { get; set; }
        public string DroidToken { get; set; }
    }
}
