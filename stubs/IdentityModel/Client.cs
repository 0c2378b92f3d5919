// Stands in for the IdentityModel 3.x client: OpenID discovery and OAuth2 token requests (password, refresh token, client credentials) over HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace IdentityModel
{
    static class OidcConstants
    {
        public const string Discovery = "/.well-known/openid-configuration";
        internal static readonly HttpClient Http = new HttpClient();
    }
}

namespace IdentityModel.Client
{
    public class BasicAuthenticationHeaderValue : AuthenticationHeaderValue
    {
        public BasicAuthenticationHeaderValue(string userName, string password)
            : base("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userName}:{password}")))
        {
        }
    }

    public class DiscoveryResponse
    {
        internal DiscoveryResponse(string error) { Error = error; }

        internal DiscoveryResponse(JsonElement json) { TokenEndpoint = Read(json, "token_endpoint"); }

        public bool IsError => Error != null;
        public string Error { get; }
        public string TokenEndpoint { get; }

        internal static string Read(JsonElement json, string name) =>
            json.ValueKind == JsonValueKind.Object && json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    }

    public static class DiscoveryClient
    {
        // The document is read from {authority}/.well-known/openid-configuration.
        public static async Task<DiscoveryResponse> GetAsync(string url)
        {
            try
            {
                if (!url.EndsWith(IdentityModel.OidcConstants.Discovery, StringComparison.Ordinal))
                    url = url.TrimEnd('/') + IdentityModel.OidcConstants.Discovery;
                using (var response = await IdentityModel.OidcConstants.Http.GetAsync(url))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        return new DiscoveryResponse($"Error connecting to {url}: {(int)response.StatusCode} {response.ReasonPhrase}");
                    // Only token_endpoint is read. There is no HTTPS requirement, issuer or
                    // endpoint check, or key set fetch, all of which IdentityModel's discovery
                    // policy applies by default.
                    var json = JsonDocument.Parse(body).RootElement.Clone();
                    var disco = new DiscoveryResponse(json);
                    return disco.TokenEndpoint == null ? new DiscoveryResponse($"No token endpoint in {url}") : disco;
                }
            }
            catch (Exception ex)
            {
                return new DiscoveryResponse($"Error connecting to {url}: {ex.Message}");
            }
        }
    }

    public class TokenResponse
    {
        readonly JsonElement _json;

        // A token endpoint's answer; text that is not JSON makes an error response.
        public TokenResponse(string raw)
        {
            try
            {
                _json = JsonDocument.Parse(raw).RootElement.Clone();
                Error = DiscoveryResponse.Read(_json, "error");
            }
            catch (Exception)
            {
                Error = raw ?? "error";
            }
        }

        public TokenResponse(Exception exception)
        {
            Error = exception.Message;
        }

        public bool IsError => Error != null;
        public string Error { get; }
        public string ErrorDescription => DiscoveryResponse.Read(_json, "error_description");
        public string AccessToken => DiscoveryResponse.Read(_json, "access_token");
        public string RefreshToken => DiscoveryResponse.Read(_json, "refresh_token");

        internal TokenResponse(string raw, HttpResponseMessage response) : this(raw)
        {
            if (!response.IsSuccessStatusCode && Error == null) Error = $"{(int)response.StatusCode} {response.ReasonPhrase}";
        }
    }

    public class TokenClient
    {
        readonly string _address, _clientId, _clientSecret;

        public TokenClient(string address, string clientId, string clientSecret)
        {
            _address = address ?? throw new ArgumentNullException(nameof(address));
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        public Task<TokenResponse> RequestClientCredentialsAsync(string scope = null) =>
            Send(new Dictionary<string, string> { ["grant_type"] = "client_credentials", ["scope"] = scope });

        public Task<TokenResponse> RequestResourceOwnerPasswordAsync(string userName, string password, string scope = null) =>
            Send(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = userName, ["password"] = password, ["scope"] = scope });

        public Task<TokenResponse> RequestRefreshTokenAsync(string refreshToken) =>
            Send(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken });

        // The client authenticates with its id and secret in the form body.
        async Task<TokenResponse> Send(Dictionary<string, string> form)
        {
            // IdentityModel 3.x's TokenClient instead sends the client id and secret in a Basic
            // Authorization header by default.
            form["client_id"] = _clientId;
            if (!string.IsNullOrEmpty(_clientSecret)) form["client_secret"] = _clientSecret;
            var fields = new List<KeyValuePair<string, string>>();
            foreach (var field in form)
                if (!string.IsNullOrEmpty(field.Value)) fields.Add(field);
            try
            {
                using (var response = await IdentityModel.OidcConstants.Http.PostAsync(_address, new FormUrlEncodedContent(fields)))
                    return new TokenResponse(await response.Content.ReadAsStringAsync(), response);
            }
            catch (Exception ex)
            {
                return new TokenResponse(ex);
            }
        }
    }
}
