/*
 * Exposes the signed-in account's name, password, tokens, device and user ids and per-project
 * identifier as properties, with only AccountName settable. Everything else is changed through the
 * async Save and Delete methods.
 */
using System;
using System.Threading.Tasks;

namespace Torretec.Interfaces
{
    /// <summary>
    /// The signed-in user's stored credentials and tokens.
    /// </summary>
    public interface ICredentialService
    {
        string AccountName { get; set; }
        string UserName { get; }
        string Password { get; }
        string AccessToken { get; }
        string RefreshToken { get; }
        string DeviceId { get; }
        Guid UserId { get; }
        DateTime TokenExpires { get; }
        string UniquePerProjectIdentifier { get; }
        int ProjectIdentifierOffset { get; }

        Task SaveAccessToken(string userName, string accessToken, string refreshToken);
        /// <summary>
        /// The token parameters default to empty strings, so a caller can store a user name and
        /// password without any tokens.
        /// </summary>
        Task SaveCredentials(string Username, string Password, string AccessToken = "", string RefreshToken = "");
        Task SaveUniquePerProjectIdentifier(string identifier);
        Task SaveProjectIdentifierOffset(int offset);
        Task DeleteCredentials();
        Task<bool> DoCredentialsExist();
    }
}
