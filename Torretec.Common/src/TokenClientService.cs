/*
 * Obtains OAuth tokens from an identity server whose endpoints are found through discovery on
 * Configuration.Authority. Configuration must be assigned before any call, because each method
 * reads it. The client-credentials and password methods each create a fresh TokenClient and store
 * it in the shared static field. RefreshTokenAsync reuses that stored client and runs discovery
 * only when no client exists yet.
 */
using System;
using System.Threading.Tasks;
using IdentityModel.Client;
using IdentityModel;
using System.Net.Http;

namespace Torretec.Common
{
    public class TokenClientService
    {
        /// <summary>
        /// Overwritten by each credentials or password request and reused by refresh.
        /// </summary>
        private static TokenClient _tokenClient;
        public static IdentityConfiguration Configuration { get; set; }

        public static void Clear()
        {
        }

        public static async Task<TokenResponse> RequestClientCredentialTokenAsync(string scopes="")
        {
            // discover endpoints from metadata
            var disco = await DiscoveryClient.GetAsync(Configuration.Authority);    
            

            if (disco.IsError)
            {
                // Here a discovery failure is reported as an error TokenResponse rather than
                // thrown.
                return new TokenResponse(disco.Error);
            }

            // request token
            _tokenClient = new TokenClient(disco.TokenEndpoint, Configuration.ClientId, Configuration.ClientSecret);

            // Both null and empty scopes fall back to the default scope list.
            if (string.IsNullOrEmpty(scopes))
            {
                scopes = "dsi_cloud_api_gateway reserved_api";
            }

            var tokenResponse = await _tokenClient.RequestClientCredentialsAsync(scopes);
            
            return tokenResponse;
        }


        public static async Task<TokenResponse> RequestResourceOwnerPasswordTokenAsync(string Username, string Password)
        {
            try
            {
                // discover endpoints from metadata
                var disco = await DiscoveryClient.GetAsync(Configuration.Authority);

                if (disco.IsError)
                {
                    // Thrown only to reach the catch below, so callers get null instead of an
                    // error response.
                    throw new Exception(disco.Error);
                }

                // request token
                _tokenClient = new TokenClient(disco.TokenEndpoint, Configuration.ClientId, Configuration.ClientSecret);

                var tokenResponse = await _tokenClient.RequestResourceOwnerPasswordAsync(Username, Password);
                return tokenResponse;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static async Task<TokenResponse> RefreshTokenAsync(string refreshToken)
        {
            try
            {
                // Refresh skips discovery when an earlier request already built a client, so it
                // keeps that client's endpoint and credentials.
                if (_tokenClient == null)
                {
                    var disco = await DiscoveryClient.GetAsync(Configuration.Authority);
                    if (disco.IsError)
                    {
                        throw new Exception(disco.Error);
                    }
                    _tokenClient = new TokenClient(disco.TokenEndpoint, Configuration.ClientId, Configuration.ClientSecret);
                }

                var tokenResponse = await _tokenClient.RequestRefreshTokenAsync(refreshToken);

                return tokenResponse;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
