/*
 * Calls the app's server. It offers typed GET and POST calls that return an IApiResponse with
 * success, status and connectivity, notification subscribe, unsubscribe and acknowledge calls, and
 * debug and failed-call reports. CommsUrl, ProjectId and CustomHeaders are shared settings, and
 * three events report errors, failed calls and token refresh errors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torretec.Interfaces
{
    /// <summary>
    /// Calls to the app's server API.
    /// </summary>
    public interface IWebApiComms
    {
        string CommsUrl { get; }
        int ProjectId { get; set; }
        Dictionary<string, string> CustomHeaders { get; set; }

        event EventHandler<object> OnError;
        event EventHandler<object> OnCallFail;
        event EventHandler<object> OnTokenRefreshError;

        Task<bool> UnSubscribeNotifications(string user, string token, string deviceId, int projectId);
        Task<bool> SubscribeNotifications(string user, string token, string deviceId, int projectId);
        Task<bool> SendUserDebugRequest(IUserDebugRequest userDebugRequest);
        Task<Guid> SendFailedAPICall(string payload, string result, string type, string url, Guid user, Guid? syncActionId = null);
        Task<IApiResponse<TResult>> GetAsync<TResult>(string uri, string token = "", bool useApi = false, bool useOwnUri = false, Dictionary<string, string> headers = null, Guid? syncActionId = null);
        /// <summary>
        /// SyncDataProvider passes the sync action's Id as syncActionId on each of its GET and POST
        /// calls.
        /// </summary>
        Task<IApiResponse<TResult>> PostAsync<TResult>(string uri, object data = null, string token = "", Dictionary<string, string> headers = null, Guid? syncActionId = null);
        Task<IApiResponse<TResult>> PostAsync<TResult>(string uri, object data, Dictionary<string, string> additionalHeaders);
        Task<IApiResponse<TResult>> PostAsync<TResult>(string uri, object data, IDictionary<string, string> projectIds);
        Task<bool> AckNotification(ISyncAction syncAction);
    }
}
