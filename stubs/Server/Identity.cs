// Stand-in for the identity server: discovery, key set, token endpoint (password, refresh_token, client_credentials) and bearer checks.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace DorveLor.Server
{
    public class Identity
    {
        readonly Store _store;
        readonly RsaSecurityKey _key;
        const int Lifetime = 3600;

        public Identity(Store store, string dataDir)
        {
            _store = store;
            var rsa = RSA.Create(2048);
            var pem = Path.Combine(dataDir, "signing-key.pem");
            if (File.Exists(pem)) rsa.ImportFromPem(File.ReadAllText(pem));
            else File.WriteAllText(pem, rsa.ExportRSAPrivateKeyPem());
            _key = new RsaSecurityKey(rsa) { KeyId = Convert.ToHexString(SHA256.HashData(rsa.ExportRSAPublicKey()))[..16] };
        }

        public static string Authority(HttpRequest r) => $"{r.Scheme}://{r.Host}";

        public void Map(WebApplication app)
        {
            app.MapGet("/.well-known/openid-configuration", (HttpRequest r) =>
            {
                var a = Authority(r);
                return Json.Ok(new JObject
                {
                    ["issuer"] = a,
                    ["jwks_uri"] = a + "/.well-known/openid-configuration/jwks",
                    ["token_endpoint"] = a + "/connect/token",
                    ["grant_types_supported"] = new JArray("password", "refresh_token", "client_credentials"),
                    ["token_endpoint_auth_methods_supported"] = new JArray("client_secret_basic", "client_secret_post"),
                    ["response_types_supported"] = new JArray("token"),
                    ["subject_types_supported"] = new JArray("public"),
                    ["id_token_signing_alg_values_supported"] = new JArray("RS256"),
                    ["scopes_supported"] = new JArray(_store.Seed["Scopes"].Select(s => (string)s)),
                });
            });

            app.MapGet("/.well-known/openid-configuration/jwks", () =>
            {
                var p = _key.Rsa.ExportParameters(false);
                return Json.Ok(new JObject
                {
                    ["keys"] = new JArray(new JObject
                    {
                        ["kty"] = "RSA", ["use"] = "sig", ["alg"] = "RS256", ["kid"] = _key.KeyId,
                        ["n"] = Base64UrlEncoder.Encode(p.Modulus), ["e"] = Base64UrlEncoder.Encode(p.Exponent),
                    })
                });
            });

            app.MapPost("/connect/token", Token);
        }

        async Task<IResult> Token(HttpRequest r)
        {
            var form = r.HasFormContentType ? await r.ReadFormAsync() : null;
            if (form == null) return Error("invalid_request");
            string clientId = form["client_id"], secret = form["client_secret"];
            var auth = r.Headers.Authorization.ToString();
            if (auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..].Trim())).Split(':', 2);
                clientId = Uri.UnescapeDataString(pair[0].Replace('+', ' '));
                secret = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "";
            }
            var client = _store.Seed["Clients"].FirstOrDefault(c => (string)c["ClientId"] == clientId && (string)c["ClientSecret"] == secret);
            if (client == null) return Error("invalid_client", 401);

            JObject user = null;
            string scope = form["scope"];
            switch ((string)form["grant_type"])
            {
                case "password":
                    user = FindUser(form["username"]);
                    if (user == null || (string)user["Password"] != form["password"]) return Error("invalid_grant", description: "invalid_username_or_password");
                    scope = string.IsNullOrEmpty(scope) ? string.Join(" ", _store.Seed["Scopes"]) : scope;
                    break;
                case "refresh_token":
                    var rt = _store.List("RefreshTokens").FirstOrDefault(t => (string)t["Token"] == form["refresh_token"]);
                    if (rt == null || (string)rt["ClientId"] != clientId) return Error("invalid_grant");
                    user = FindUser((string)rt["Username"]);
                    if (user == null) return Error("invalid_grant");
                    scope = (string)rt["Scope"];
                    _store.Take("RefreshTokens", t => t == rt);
                    break;
                case "client_credentials":
                    var allowed = client["Scopes"].Select(s => (string)s).ToList();
                    scope = string.IsNullOrEmpty(scope) ? string.Join(" ", allowed) : scope;
                    if (scope.Split(' ', StringSplitOptions.RemoveEmptyEntries).Any(s => !allowed.Contains(s))) return Error("invalid_scope");
                    break;
                default:
                    return Error("unsupported_grant_type");
            }

            var claims = new List<Claim> { new Claim("client_id", clientId), new Claim("scope", scope ?? "") };
            if (user != null)
            {
                claims.Add(new Claim("sub", (string)user["Id"]));
                claims.Add(new Claim("name", (string)user["Username"]));
                claims.Add(new Claim("email", (string)user["Email"] ?? ""));
                claims.Add(new Claim("role", (string)user["Role"] ?? ""));
            }
            var now = DateTime.UtcNow;
            var jwt = new JwtSecurityToken(Authority(r), "api", claims, now, now.AddSeconds(Lifetime),
                new SigningCredentials(_key, SecurityAlgorithms.RsaSha256));
            var res = new JObject
            {
                ["access_token"] = new JwtSecurityTokenHandler().WriteToken(jwt),
                ["expires_in"] = Lifetime,
                ["token_type"] = "Bearer",
                ["scope"] = scope,
            };
            if (user != null)
            {
                var refresh = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                _store.Add("RefreshTokens", new JObject { ["Token"] = refresh, ["Username"] = user["Username"], ["ClientId"] = clientId, ["Scope"] = scope, ["Issued"] = now });
                res["refresh_token"] = refresh;
            }
            return Json.Ok(res);
        }

        public JObject FindUser(string username) =>
            (JObject)_store.List("Users").FirstOrDefault(u => string.Equals((string)u["Username"], username, StringComparison.OrdinalIgnoreCase));

        public JObject UserById(Guid? id) => (JObject)_store.List("Users").FirstOrDefault(u => Guid.TryParse(u["Id"]?.ToString(), out var g) && g == id);

        static IResult Error(string error, int status = 400, string description = null) =>
            Json.Ok(description == null ? new JObject { ["error"] = error } : new JObject { ["error"] = error, ["error_description"] = description }, status);

        // Bearer check for every /api/ route except the few the app calls before it has a token.
        public async Task Check(HttpContext ctx, RequestDelegate next)
        {
            var path = ctx.Request.Path.Value ?? "";
            var open = new[] { "/api/user/forgotPasswordPost", "/api/user/usernameAvailable" };
            if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase)
                && !open.Any(o => path.Equals(o, StringComparison.OrdinalIgnoreCase)))
            {
                var auth = ctx.Request.Headers.Authorization.ToString();
                try
                {
                    if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) throw new SecurityTokenException("no bearer token");
                    // Issuer checking is turned off because the issuer written into each token is
                    // the scheme and host of the request that asked for it, so a token is accepted
                    // whichever host name it was issued under. The allowed clock skew is 30
                    // seconds, not the five-minute default of the Microsoft token validation
                    // library, so an expired token is refused soon after its one-hour lifetime
                    // ends.
                    var p = new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(auth[7..].Trim(), new TokenValidationParameters
                    {
                        IssuerSigningKey = _key, ValidateIssuer = false, ValidAudience = "api", ClockSkew = TimeSpan.FromSeconds(30),
                    }, out _);
                    ctx.User = p;
                }
                catch (Exception e)
                {
                    ctx.Response.StatusCode = 401;
                    await ctx.Response.WriteAsync(e.Message);
                    return;
                }
            }
            await next(ctx);
        }
    }
}
