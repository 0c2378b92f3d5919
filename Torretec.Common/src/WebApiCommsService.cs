/*
 * Client HTTP layer with two kinds of call: unauthenticated requests to CommsUrl (device
 * registration, failure logs, debug requests, acks) and bearer-token requests to the services API
 * configured in TokenClientService. Every request gets a newly built HttpClient carrying
 * CustomHeaders plus device id, app version and project id headers. Token calls first refresh an
 * expired access token through the credential service, falling back to a username/password grant.
 * Failures surface through the OnError, OnCallFail and OnTokenRefreshError events and, while
 * LogFailedApiCalls is on, are posted to api/FailedAPICall. The project id, set by
 * SubscribeNotifications or ProjectId, is stamped into the headers and payloads of later calls.
 */
using IdentityModel.Client;
using Torretec.Common.Models;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SQLite;
using Xamarin.Forms;

namespace Torretec.Common
{
    public class WebApiCommsService : IWebApiComms
    {
        #region Properties

        public string CommsUrl { get; private set; }

        /// <summary>
        /// Used only as a prefix in the result text of failure logs sent by GetAsync and PostAsync.
        /// </summary>
        public Guid? SyncServiceInstance { get; set; }

        /// <summary>
        /// When true, every handler built for a request sets ClientCertificateOptions to Manual.
        /// </summary>
        public bool DebugMode { get; set; }

        #region IWebApiComms Members

        /// <summary>
        /// Shares its backing field with SubscribeNotifications. The value feeds the
        /// MobileProjectId header and the project id in debug requests and failure logs.
        /// </summary>
        public int ProjectId { get => _projectId; set => _projectId = value; }

        #endregion
        /// <summary>
        /// Raised with an anonymous object holding Method and Exception whenever a request or token
        /// call throws; the sender is this service.
        /// </summary>
        public event EventHandler<object> OnError;

        /// <summary>
        /// Raised by GetAsync and PostAsync on a non-success response, with the URL, payload and a
        /// "status - body" result string.
        /// </summary>
        public event EventHandler<object> OnCallFail;

        /// <summary>
        /// Raised with the failing TokenResponse only after both the refresh grant and the password
        /// grant have failed.
        /// </summary>
        public event EventHandler<object> OnTokenRefreshError;

        /// <summary>
        /// The constructor argument, "Unknown" by default. It is sent as the MobileAppVersion
        /// header and parsed as an integer for the minimum-version check.
        /// </summary>
        public string AppVersion => _appVersion;


        /// <summary>
        /// Raw response text of the first DeviceRegister post in SubscribeNotifications; null when
        /// that call failed or the device was offline.
        /// </summary>
        public string LatestAppVersion { get; set; }
        
        /// <summary>
        /// Gates reporting of non-success responses to api/FailedAPICall. SendFailedAPICall refuses
        /// to report on that endpoint itself.
        /// </summary>
        public bool LogFailedApiCalls { get; set; } = true;

        /// <summary>
        /// Copied onto each client built by MakeUnAuthenticatedWebApiCall and CreateHttpClient,
        /// ahead of the Mobile* headers.
        /// </summary>
        public Dictionary<string, string> CustomHeaders { get; set; } = new Dictionary<string, string>();

        #endregion
        #region ServiceVariables

        private readonly IRepoService<SQLiteAsyncConnection> Db;
        private readonly IMobileHelper _mobileHelper;
        /// <summary>
        /// Ignores nulls and lets enums arrive as names. It is used only when GetAsync and
        /// PostAsync deserialize responses, not when request bodies are serialized.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        private readonly ICredentialService _credentialService;
        /// <summary>
        /// Stays zero until set; it is sent as the MobileProjectId header on every request built
        /// here.
        /// </summary>
        private int _projectId = 0;
        private string _appVersion;

        #endregion ServiceVariables

        #region Constructors (1) 

        /// <summary>
        /// Only stores settings and dependencies; nothing goes over the network until a method is
        /// called.
        /// </summary>
        public WebApiCommsService(IRepoService<SQLiteAsyncConnection> db, ICredentialService credentialService, 
            IMobileHelper mobileHelper, string appVersion = "Unknown", string commsUrl = "http://203.0.113.10:8097/")
        {
            _serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // StringEnumConverter lets JSON enum values given as names, such as "Active", bind to
            // enum properties.
            _serializerSettings.Converters.Add(new StringEnumConverter());

            _credentialService = credentialService;
            _appVersion = appVersion;
            _mobileHelper = mobileHelper;

            CommsUrl = commsUrl;

        }

        #endregion Constructors

        #region Methods

        #region IWebApiComms Members

        /// <summary>
        /// Shape of the api/project/latestVersion response. SubscribeNotifications compares the
        /// version strings as integers after removing every 'v'.
        /// </summary>
        public class LatestAppVersionInfo
        {
            public string MinimumRequiredAndroidAppVersion { get; set; }
            public string MinimumRequiredIosAppVersion { get; set; }
            public string AndroidAppUrl { get; set; }
            public string IosAppUrl { get; set; }
            
        }

        /// <summary>
        /// Posts the device details to api/DeviceUnRegister and always returns true, because the
        /// unauthenticated call returns default on any failure instead of throwing. Only the token
        /// field for the running platform is filled; the other is sent as an explicit null, since
        /// this path uses default serializer settings.
        /// </summary>
        public async Task<bool> UnSubscribeNotifications(string user, string token, string deviceId, int projectId)
        {
            var result = await MakeUnAuthenticatedWebApiCall<VMDeviceRegister>(CommsUrl + "api/DeviceUnRegister", true, new VMDeviceRegister()
                {
                    DeviceId = deviceId,
                    DroidToken = Xamarin.Forms.Device.RuntimePlatform == "Android" ? token : null,
                    iOSToken = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? token : null,
                    Username = user,
                    ProjectId = projectId
                });

            return true;
        }

        /// <summary>
        /// Registers the device, stores a per-project device identifier, then enforces the server's
        /// minimum app version. The same registration payload goes to api/DeviceRegister twice:
        /// first as a POST whose raw text becomes LatestAppVersion, then as a GET with no body
        /// whose raw text is saved through the credential service. Every path that does not throw
        /// returns true.
        /// </summary>
        public async Task<bool> SubscribeNotifications(string user, string token, string deviceId, int projectId)
        {
            // Set first so that the MobileProjectId header of the calls below carries the new
            // project.
            _projectId = projectId;



            var autoIncrementNumbers = await MakeUnAuthenticatedWebApiCall<string>(CommsUrl + "api/DeviceRegister", true, new VMDeviceRegister()
            {
                DeviceId = deviceId,
                DroidToken = Xamarin.Forms.Device.RuntimePlatform == "Android" ? token : null,
                iOSToken = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? token : null,
                Username = user,
                ProjectId = projectId
            });

            LatestAppVersion = autoIncrementNumbers;


            var uniqueDeviceIdPerProject = await MakeUnAuthenticatedWebApiCall<string>(CommsUrl + "api/DeviceRegister", false, new VMDeviceRegister()
            {
                DeviceId = deviceId,
                DroidToken = Xamarin.Forms.Device.RuntimePlatform == "Android" ? token : null,
                iOSToken = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? token : null,
                Username = user,
                ProjectId = projectId
            });
                        
            await _credentialService.SaveUniquePerProjectIdentifier(uniqueDeviceIdPerProject);

            // Null when offline, on a non-success status or on any exception; in each of those
            // cases the version check is skipped.
            var versionInfo = await MakeUnAuthenticatedWebApiCall<LatestAppVersionInfo>(CommsUrl + $"api/project/latestVersion/{projectId}");

            if(versionInfo == null)
            {
                return true;
            }

            // A non-numeric version such as the default "Unknown" parses to 0, so any positive
            // server minimum then requires an update.
            int.TryParse(_appVersion.Trim(), out var currentAppVersion);

            // Both platform minimums must be present for the check to run, even though only the
            // current platform's value is compared.
            if(string.IsNullOrEmpty(versionInfo.MinimumRequiredIosAppVersion) || string.IsNullOrEmpty(versionInfo.MinimumRequiredAndroidAppVersion))
            {
                return true;
            }

            int serverAppVersion;
            if (Device.RuntimePlatform == "iOS")
            {
                // For example, "v42 " becomes "42" and parses to 42. An unparsable value leaves 0,
                // which requires no update for any non-negative current version.
                int.TryParse(versionInfo.MinimumRequiredIosAppVersion.Replace("v", "").Trim(), out serverAppVersion);
            }
            else
            {
                int.TryParse(versionInfo.MinimumRequiredAndroidAppVersion.Replace("v", "").Trim(), out serverAppVersion);
            }

            // A plain integer comparison: a current version of 41 against a minimum of 42 shows
            // the dialog, while 42 against 42 does not.
            if (currentAppVersion < serverAppVersion)
            {
                // Updating app to latest version is required
                var userAction = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    CancelText = "Close app",
                    Message = "You are not on the latest required version to be able to use this application. Please update to the latest version",
                    OkText = "Update now",
                    Title = "Update Required",
                });


                if (userAction)
                {
                    // The store link is chosen by platform. TerminateApp runs in both branches, so
                    // the app exits whichever button the user presses.
                    Device.OpenUri(new Uri(Device.RuntimePlatform == "Android" ? versionInfo.AndroidAppUrl : versionInfo.IosAppUrl));
                    _mobileHelper.TerminateApp();
                }
                else
                {
                    _mobileHelper.TerminateApp();
                }
            }

            
            return true;
        }

        /// <summary>
        /// Turns each listed symbol and the space into an underscore, except '@', which is removed;
        /// for example "a b@c-d" becomes "a_bc_d".
        /// </summary>
        private string RemoveInvalidChars(string val)
        {
            return val.Replace("~", "_").Replace("!", "_").Replace("@", "").Replace("#", "_").Replace(";", "_").Replace("%", "_").Replace("^", "_").Replace(" ", "_").Replace("*", "_").Replace("+", "_").Replace("=", "_").Replace("{", "_").Replace("}", "_").Replace("|", "_").Replace("<", "_").Replace(">", "_").Replace("-", "_");
        }

        /// <summary>
        /// Stamps the request with the current project id and with the user and device ids, then
        /// posts it without authentication. Returns false whenever the call fails, because that
        /// yields default(bool).
        /// </summary>
        public async Task<bool> SendUserDebugRequest(IUserDebugRequest userDebugRequest)
        {
            userDebugRequest.ProjectId = _projectId;

            // Resolved from the container at call time rather than taken from the injected
            // _credentialService field.
            var creds = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<ICredentialService>();

            userDebugRequest.UserId = creds.UserId;

            userDebugRequest.DeviceId = creds.DeviceId;

            return await MakeUnAuthenticatedWebApiCall<bool>(CommsUrl + "api/UserDebugRequest", true, userDebugRequest);
        }

        /// <summary>
        ///     Sends failed API call for debugging.
        /// </summary>
        public async Task<Guid> SendFailedAPICall(string payload, string result, string type, string url, Guid user, Guid? syncActionId = null)
        {
            // Stops a failed failure report from reporting itself, which would otherwise recurse
            // through MakeUnAuthenticatedWebApiCall without end.
            if (url == CommsUrl + "api/FailedAPICall")
            {
                return Guid.Empty;
            }

            // Each entry gets a new Id and a local-time DateStamp. The result is the Guid returned
            // by the server, or Guid.Empty when the call fails.
            var response = await MakeUnAuthenticatedWebApiCall<Guid>(CommsUrl + "api/FailedAPICall", true, new FailedAPICall
            {
                Id = Guid.NewGuid(),
                DateStamp = DateTime.Now,
                Payload = payload,
                Result = result,
                Type = type,
                Url = url,
                UserId = user,
                ProjectId = _projectId,
                SyncActionId = syncActionId
            });

            return response;
        }

        /// <summary>
        /// Sends one request to a full URL without a bearer token. Returns default(T) when offline,
        /// on a non-success status or on any exception; exceptions are also raised through OnError.
        /// A string T receives the raw body, and other types are parsed with default Newtonsoft
        /// settings rather than _serializerSettings.
        /// </summary>
        private async Task<T> MakeUnAuthenticatedWebApiCall<T>(string url, bool isPost = false, object postDataObject = null)
        {
            try
            {
                // Offline returns default quietly: no event is raised and no failure is logged.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    return default;
                }

                // A new handler and client per call means headers added below never carry over
                // from one request to another.
                var httpClientHandler = new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
                };

                // Change only for debug mode.
                if (DebugMode)
                {
                    httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Manual;
                }

                var httpClient = new HttpClient(httpClientHandler);
                
                foreach (var header in CustomHeaders)
                {
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }

                httpClient.DefaultRequestHeaders.Add("MobileDeviceId", _credentialService.DeviceId);
                httpClient.DefaultRequestHeaders.Add("MobileAppVersion", _appVersion);
                httpClient.DefaultRequestHeaders.Add("MobileProjectId", _projectId.ToString());

                // A stalled request can hold the caller for up to five minutes; the timeout
                // exception is then caught below and default is returned.
                httpClient.Timeout = TimeSpan.FromMinutes(5);

                HttpResponseMessage response;

                if(isPost)
                {
                    // Without a payload object the POST carries an empty body.
                    var jsonPayload = new StringContent("");
                    if (postDataObject != null)
                    {
                        jsonPayload = new StringContent(JsonConvert.SerializeObject(postDataObject), Encoding.UTF8, "application/json");
                    }

                    response = await httpClient.PostAsync(new System.Uri(url), jsonPayload);
                }
                else
                {
                    response = await httpClient.GetAsync(new System.Uri(url));
                }

                // The failure is reported before the result is decided. If the failing URL is the
                // failure endpoint itself, SendFailedAPICall returns at once.
                if(!response.IsSuccessStatusCode && LogFailedApiCalls)
                {
                    var req = "MakeUnAuthenticatedWebApiCall - " + JsonConvert.SerializeObject(postDataObject);
                    var res =  await response.Content.ReadAsStringAsync();
                    await SendFailedAPICall(req, $"{response.StatusCode} - {res}", "POST", url, _credentialService.UserId);
                }

                if (response.IsSuccessStatusCode)
                {
                    var nopResult = await response.Content.ReadAsStringAsync();

                    var raw = nopResult;

                    // Strings are returned raw because the JSON parser would reject plain text;
                    // for example, an unquoted body abc123 would throw.
                    if (typeof(T) == typeof(string))
                    {
                        return (T)(object)raw;
                    }

                    // Parsing runs on a pool thread. A malformed body throws there and ends in the
                    // catch below, which returns default.
                    return await Task.Factory.StartNew<T>(() =>
                    {
                        return JsonConvert.DeserializeObject<T>(raw);
                    });
                }

                return default;
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, new { Method="MakeUnAuthenticatedWebApiCall", Exception = ex});

                return default;
            }
        }

        /// <summary>
        /// Returns only Data, which is default(TResult) whenever GetAsync reports a failure.
        /// </summary>
        public async Task<TResult> GetAsyncDefaultOnFail<TResult>(string uri, string token = "", bool useAuthApi = false, bool useOwnUri = false)
        {
            var res = await GetAsync<TResult>(uri, token, useAuthApi, useOwnUri, null);
            return res.Data;
        }

        /// <summary>
        /// Authenticated GET. The response separates offline (IsConnected false), an HTTP failure
        /// (Success false with status and body) and an exception (Success false with message text).
        /// The uri is used as given when useOwnUri is set; with useAuthApi it is appended to the
        /// token authority, and otherwise it is joined to the services API base.
        /// </summary>
        public async Task<IApiResponse<TResult>> GetAsync<TResult>(string uri, string token = "", 
            bool useAuthApi = false, bool useOwnUri = false, Dictionary<string, string> headers = null, Guid? syncActionId = null)
        {
            string serialized;
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    return new ApiResponse<TResult>
                    {
                        IsConnected = false,
                        Success = false
                    };
                }

                if(!useOwnUri)
                {
                    if (useAuthApi)
                    {
                        uri = TokenClientService.Configuration.Authority + uri;
                    }
                    else
                    {
                        // On Android and iOS, Path.Combine inserts '/' when the base lacks a
                        // trailing one. A uri that starts with '/' counts as rooted and replaces
                        // the base entirely.
                        uri = System.IO.Path.Combine(TokenClientService.Configuration.ServicesApi, uri);
                    }
                }

                // An empty token means using the stored access token and refreshing it if it has
                // expired. A token supplied by the caller is sent as is, with no expiry check.
                var setNewToken = true;
                if (token == "")
                {
                    token = _credentialService.AccessToken;
                }
                else
                {
                    setNewToken = false;
                }

                var httpClient = await CreateHttpClient(token, setNewToken);

                // Caller headers replace any default header of the same name; entries with an
                // empty key are skipped.
                if (headers != null)
                {
                    foreach (var header in headers)
                        AddHeaderParameter(httpClient, header.Key, header.Value);
                }
                Console.WriteLine("========= GetAsync Start - " + uri + " ==========");
                var response = await httpClient.GetAsync(uri);

                // On a 401, HandleResponse forces a token refresh, but this request is not
                // repeated; it still returns a failure, and only later calls carry the new token.
                if (!await HandleResponse(response))
                {
                    System.Diagnostics.Debugger.Break();
                    var errorResponse = await response.Content.ReadAsStringAsync();

                    OnCallFail?.Invoke(this, new { Method = "GetAsync", Url = uri, Payload = "", Result = string.Format("{0} - {1}", response.StatusCode, errorResponse) });

                    Console.WriteLine("========= GetAsync Error - " + uri + " ==========");
                    Console.WriteLine("Error - " + errorResponse);
                    Console.WriteLine("=======================================");

                    if(LogFailedApiCalls)
                    {
                        await SendFailedAPICall(null, $"{SyncServiceInstance} {response.StatusCode} - {errorResponse}", "GET", uri, _credentialService.UserId, syncActionId);
                    }
                    
                    return new ApiResponse<TResult>
                    {
                        IsConnected = true,
                        Success = false,
                        Error = errorResponse,
                        ErrorCode = response.StatusCode,
                        StatusCode = response.StatusCode,
                    };
                }

                Console.WriteLine("========= GetAsync Success - " + uri + " ==========");
                serialized = await response.Content.ReadAsStringAsync();

                var res = default(TResult);

                // String results skip JSON parsing; other types are parsed on a pool thread with
                // _serializerSettings.
                if (typeof(TResult) == typeof(string))
                {
                    res = (TResult)(object)serialized;
                }
                else
                {
                    res = await Task.Run(() => JsonConvert.DeserializeObject<TResult>(serialized, _serializerSettings));
                }

                return new ApiResponse<TResult>
                {
                    IsConnected = true,
                    Success = true,
                    StatusCode = response.StatusCode,
                    Data = res
                };
            }
            catch (Exception ex)
            {
                // Exceptions, timeouts and malformed JSON included, give IsConnected true and
                // Success false. Error joins the message with the inner message, so without an
                // inner exception it reads "message - ".
                OnError?.Invoke(this, new { Method = "GetAsync", Exception = ex });
                Console.WriteLine(ex.Message);
                return new ApiResponse<TResult>
                {
                    IsConnected = true,
                    Success = false,
                    Error = ex.Message + " - " + ex.InnerException?.Message
                };
            }
        }

        /// <summary>
        /// The header name becomes a single entry with an empty value. The default empty name is
        /// skipped by AddHeaderParameter, so no extra header is sent.
        /// </summary>
        public async Task<TResult> PostAsyncDefaultOnFail<TResult>(string uri, object data, string token = "", string header = "")
        {
            var res = await PostAsync<TResult>(uri, data, token, new Dictionary<string, string> { { header, "" } }, null);
            return res.Data;
        }

        /// <summary>
        /// Posts with the given headers added to the request.
        /// </summary>
        public Task<IApiResponse<TResult>> PostAsync<TResult>(string uri, object data, Dictionary<string, string> additionalHeaders)
        {
            return PostAsync<TResult>(uri, data, "", additionalHeaders, null);
        }

        /// <summary>
        /// Posts with the given headers (the project header) added to the request.
        /// </summary>
        public Task<IApiResponse<TResult>> PostAsync<TResult>(string uri, object data, IDictionary<string, string> projectIds)
        {
            // Copied into a Dictionary because the main overload takes that concrete type; keys
            // become header names and values become header values.
            return PostAsync<TResult>(uri, data, "", new Dictionary<string, string>(projectIds), null);
        }

        /// <summary>
        /// Authenticated POST that always targets the services API base. The body is serialized as
        /// JSON with nulls omitted, and because _serializerSettings is not used, enums go out as
        /// numbers. It returns the same offline, failure and exception response shapes as GetAsync.
        /// </summary>
        public async Task<IApiResponse<TResult>> PostAsync<TResult>(string uri, object data, string token = "", 
            Dictionary<string, string> headers = null, Guid? syncActionId = null)
        {
            string serialized;
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    return new ApiResponse<TResult>
                    {
                        IsConnected = false,
                        Success = false
                    };
                }

                uri = System.IO.Path.Combine(TokenClientService.Configuration.ServicesApi, uri);

                var setNewToken = true;
                if (token == "")
                {
                    token = _credentialService.AccessToken;
                }
                else
                {
                    setNewToken = false;
                }

                var httpClient = await CreateHttpClient(token, setNewToken);

                HttpContent content;

                if (headers != null)
                {
                    foreach (var header in headers)
                        AddHeaderParameter(httpClient, header.Key, header.Value);
                }
                var serObject = JsonConvert.SerializeObject(data, 
                    new JsonSerializerSettings { 
                        NullValueHandling = NullValueHandling.Ignore
                    });
                // StringContent defaults to text/plain, so the next line marks the UTF-8 body as
                // application/json, with no charset parameter.
                content = new StringContent(serObject);

                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                Console.WriteLine("========= PostAsync Start - " + uri + " ==========");
                var response = await httpClient.PostAsync(uri, content);

                if (!await HandleResponse(response))
                {
                    var errorResponse = await response.Content.ReadAsStringAsync();

                    // The event carries both the original object and its serialized text, so
                    // listeners see exactly what was sent.
                    OnCallFail?.Invoke(this, new { Method = "PostAsync", Url = uri, Payload = data, 
                        Package = serObject, Result = string.Format("{0} - {1}", response.StatusCode, errorResponse) });

                    Console.WriteLine("========= PostAsync Error - " + uri + " ==========");
                    Console.WriteLine($"Code - {response.StatusCode}");
                    Console.WriteLine($"Error - " + errorResponse);
                    Console.WriteLine($"Package - " + serObject);

                    if (LogFailedApiCalls)
                    {
                        await SendFailedAPICall(serObject, $"{SyncServiceInstance} {response.StatusCode} - {errorResponse}", 
                            "POST", uri, _credentialService.UserId, syncActionId);
                    }

                    return new ApiResponse<TResult>
                    {
                        IsConnected = true,
                        Success = false,
                        Error = errorResponse,
                        ErrorCode = response.StatusCode,
                        StatusCode = response.StatusCode,
                    };
                }

                Console.WriteLine("========= PostAsync Success - " + uri + " ==========");
                serialized = await response.Content.ReadAsStringAsync();

                // String results return early with the raw body; ChangeType from string to string
                // returns the same text.
                if (typeof(TResult) == typeof(string))
                {
                    return new ApiResponse<TResult>
                    {
                        IsConnected = true,
                        Success = true,
                        StatusCode = response.StatusCode,
                        Data = (TResult)Convert.ChangeType(serialized, typeof(TResult))
                    };
                }

                var res = default(TResult);

                if (typeof(TResult) == typeof(string))
                {
                    res = (TResult)(object)serialized;
                }
                else
                {
                    // Non-string results are parsed on a pool thread with _serializerSettings.
                    res = await Task.Run(() => JsonConvert.DeserializeObject<TResult>(serialized, _serializerSettings));
                }

                return new ApiResponse<TResult>
                {
                    IsConnected = true,
                    Success = true,
                    StatusCode = response.StatusCode,
                    Data = res
                };
            }
            catch (Exception ex)
            {
                // An exception returns IsConnected true, like GetAsync, even when it came from the
                // network layer.
                OnError?.Invoke(this, new { Method = "PostAsync", Exception = ex });
                return new ApiResponse<TResult>
                {
                    IsConnected = true,
                    Success = false,
                    Error = ex.Message + " - " + ex.InnerException?.Message
                };
            }
        }

        #endregion
        #region Services

        /// <summary>
        /// Builds a client with gzip/deflate decompression, a five-minute timeout, CustomHeaders,
        /// the three Mobile* headers, a JSON Accept header and, when a token is available, a Bearer
        /// Authorization header.
        /// </summary>
        private async Task<HttpClient> CreateHttpClient(string token = "", bool checkForRefresh = true)
        {
            var httpClientHandler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
            };

            // Change only for debug mode.
            if (DebugMode)
            {
                httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Manual;
            }

            var httpClient = new HttpClient(httpClientHandler);
            httpClient.Timeout = TimeSpan.FromMinutes(5);

            // A refresh can replace the token. If both grants fail, it becomes null and the
            // request is sent without an Authorization header.
            if (checkForRefresh)
            {
                token = await RefreshTokenIfNeeded(token, false);
            }
            
            foreach (var header in CustomHeaders)
            {
                httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
            }

            httpClient.DefaultRequestHeaders.Add("MobileDeviceId", _credentialService.DeviceId);
            httpClient.DefaultRequestHeaders.Add("MobileAppVersion", _appVersion);
            httpClient.DefaultRequestHeaders.Add("MobileProjectId", _projectId.ToString());

            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // if token, use it
            if (!String.IsNullOrEmpty(token))
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            return httpClient;
        }

        /// <summary>
        /// Replaces rather than appends: a header of the same name, whether a custom header or a
        /// Mobile* default, is removed first. A null client or an empty name is ignored.
        /// </summary>
        private void AddHeaderParameter(HttpClient httpClient, string parameter, string value)
        {
            if (httpClient == null)
                return;

            if (String.IsNullOrEmpty(parameter))
                return;

            if (httpClient.DefaultRequestHeaders.Contains(parameter))
                httpClient.DefaultRequestHeaders.Remove(parameter);

            httpClient.DefaultRequestHeaders.Add(parameter, value);
        }

        /// <summary>
        /// Sets Basic authorization only when both the id and the secret contain non-whitespace
        /// text; otherwise the client is left unchanged.
        /// </summary>
        private void AddBasicAuthenticationHeader(HttpClient httpClient, string clientId, string clientSecret)
        {
            if (httpClient == null)
                return;

            if (String.IsNullOrWhiteSpace(clientId) || String.IsNullOrWhiteSpace(clientSecret))
                return;

            httpClient.DefaultRequestHeaders.Authorization = new BasicAuthenticationHeaderValue(clientId, clientSecret);
        }

        /// <summary>
        /// Returns the existing token while the stored expiry lies in the future, unless forced.
        /// Otherwise it tries the refresh token, then a password grant with the stored username and
        /// password. Each success saves the new access and refresh tokens and returns the access
        /// token; if both grants fail it raises OnTokenRefreshError and returns null.
        /// </summary>
        private async Task<string> RefreshTokenIfNeeded(string existingToken, bool force = false)
        {
            // TokenExpires is compared with UtcNow, so it has to be stored in UTC; a local time
            // would move the expiry by the zone offset.
            if (_credentialService.TokenExpires > DateTime.UtcNow && !force)
            {
                return existingToken;
            }

            TokenResponse tokenResponse;
            try
            {
                tokenResponse = await TokenClientService.RefreshTokenAsync(_credentialService.RefreshToken);
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, new { Method = "TokenClientService.RefreshTokenAsync", Exception = ex });
                // The exception is wrapped in an error TokenResponse, so the fallback below runs
                // just as it does for a server-side error.
                tokenResponse = new TokenResponse(ex);
            }

            if (!tokenResponse.IsError)
            {
                existingToken = tokenResponse.AccessToken;
                await _credentialService.SaveAccessToken(_credentialService.AccountName, tokenResponse.AccessToken, tokenResponse.RefreshToken);
            }
            else
            {
                //Check for expired refresh token.
                try
                {
                    // Covers an expired or revoked refresh token by signing in again with the
                    // saved credentials.
                    tokenResponse = await TokenClientService.RequestResourceOwnerPasswordTokenAsync(_credentialService.UserName, _credentialService.Password);
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(this, new { Method = "TokenClientService.RequestResourceOwnerPasswordTokenAsync", Exception = ex });
                    tokenResponse = new TokenResponse(ex);
                }

                if (tokenResponse.IsError)
                {
                    OnTokenRefreshError?.Invoke(this, tokenResponse);
                    // Callers treat null as having no token: CreateHttpClient then omits the
                    // Authorization header.
                    return null;
                }

                existingToken = tokenResponse.AccessToken;
                await _credentialService.SaveAccessToken(_credentialService.AccountName, tokenResponse.AccessToken, tokenResponse.RefreshToken);
            }
            return existingToken;
        }

        /// <summary>
        /// Returns the response's success flag. On a 401 it forces a refresh so that later calls
        /// carry a new token.
        /// </summary>
        private async Task<bool> HandleResponse(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // Reading the body here does not stop callers from reading it again, because
                // HttpClient buffers response content by default.
                var errorResponseResult = await response.Content.ReadAsStringAsync();

                
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The new token is saved inside RefreshTokenIfNeeded, so its return value is
                    // not needed here.
                    await RefreshTokenIfNeeded(_credentialService.AccessToken, true);
                }
            }
            return response.IsSuccessStatusCode;
        }

       
        /// <summary>
        /// Resolves urlWithoutBaseUrl against the Uri created at the start and returns the parsed
        /// body. It returns default(T) when offline, on a non-success status or on any exception,
        /// and unlike the unauthenticated variant it raises no event and logs no failure.
        /// </summary>
        private async Task<T> MakeAuthenticatedWebApiCall<T>(string urlWithoutBaseUrl, bool isPost = false, object postDataObject = null)
        {
            try
            {
                Uri uri = new Uri("");
                if (!CrossConnectivity.Current.IsConnected)
                {
                    return default;
                }

                var httpClientHandler = new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
                };
                
                // Change only for debug mode.
                if (DebugMode)
                {
                    httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Manual;
                }

                var httpClient = new HttpClient(httpClientHandler);

                HttpResponseMessage response = null;

                if(isPost)
                {
                    var jsonPayload = new StringContent("");
                    if (postDataObject != null)
                    {
                        jsonPayload = new StringContent(JsonConvert.SerializeObject(postDataObject), Encoding.UTF8, "application/json");
                    }

                    response = await httpClient.PostAsync(new System.Uri(uri, urlWithoutBaseUrl), jsonPayload);
                }
                else
                {
                    response = await httpClient.GetAsync(new System.Uri(uri, urlWithoutBaseUrl));
                }
                
                if (response.IsSuccessStatusCode)
                {
                    var nopResult = await response.Content.ReadAsStringAsync();

                    var raw = nopResult;

                    return await Task.Factory.StartNew<T>(() =>
                    {
                        return JsonConvert.DeserializeObject<T>(raw);
                    });
                }

                return default;
            }
            catch (Exception)
            {
                return default;
            }
        }

        /// <summary>
        /// Maps "PushMobileAck" to isPush true and every other type, "Wso2MobileAck" included, to
        /// false, then posts the acknowledgement without authentication.
        /// </summary>
        public async Task<bool> AckNotification(ISyncAction syncAction)
        {
            var isPush = false;

            if(syncAction.Type == "PushMobileAck")
            {
                isPush = true;
            }
            else if(syncAction.Type == "Wso2MobileAck")
            {
                isPush = false;
            }

            // The anonymous object's camelCase property names are the JSON field names sent to the
            // server.
            var res = await MakeUnAuthenticatedWebApiCall<bool?>(CommsUrl + "api/ack", true,
                new
                {
                    messageId = syncAction.AffectedId,
                    isPush = isPush,
                    dateReceived = syncAction.DateAdded,
                    deviceId = _credentialService.DeviceId
                });
            // True whenever the body parses to a bool, so a body of false still returns true.
            // Returns false for a "null" body, when offline or when the call fails.
            return res.HasValue;
        }

        #endregion Services
        #endregion Methods
    }
}
