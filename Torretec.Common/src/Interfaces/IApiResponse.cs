using System.Net;

namespace Torretec.Interfaces
{
    /// <summary>
    /// The outcome of one server call and its payload.
    /// </summary>
    public interface IApiResponse<T>
    {
        bool Success { get; set; }
        string Error { get; set; }
        HttpStatusCode ErrorCode { get; set; }
        HttpStatusCode StatusCode { get; set; }
        T Data { get; set; }
        bool IsConnected { get; set; }
    }
}
