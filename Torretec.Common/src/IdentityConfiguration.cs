/*
 * Holds the client credentials and authority address that TokenClientService reads for discovery
 * and token requests.
 */
namespace Torretec.Common
{
    public class IdentityConfiguration
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Authority { get; set; }
        public string ServicesApi { get; set; }
    }
}
