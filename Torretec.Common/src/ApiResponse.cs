/*
 * Data transfer object for one API call: success flag, error text and code, HTTP status,
 * connection state and typed payload.
 */
using System.Net;
using Torretec.Interfaces;

namespace Torretec.Common
{
    public class ApiResponse<T> : IApiResponse<T>
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public HttpStatusCode ErrorCode { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public T Data { get; set; }

        public bool IsConnected { get; set; }
    }
}
