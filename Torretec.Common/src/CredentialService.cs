/*
 * Keeps one login account per AccountName in Xamarin.Auth secure storage, with every value held as
 * a string in the account's Properties dictionary. Each getter does a fresh storage lookup through
 * CurrentAccount, and each save method reads the account, edits its properties and saves it back
 * under the same AccountName. SaveCredentials decodes the JWT access token to derive UserId and
 * TokenExpires. When UseUserTable is set, it also mirrors the user into a SQLite User table
 * through the repository resolved at construction. AccountName must be set before any call,
 * because every lookup and save is keyed on it.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using FreshTinyIoC;
using Torretec.Common.Models;
using Torretec.Interfaces;
using Microsoft.IdentityModel.Tokens;
using SQLite;
using Xamarin.Auth;

namespace Torretec.Common
{
    public class CredentialService:ICredentialService
    {        
        /// <summary>
        /// Resolved once from the FreshTinyIoC container, so the registration must exist before
        /// this service is created; it is only used when UseUserTable is true.
        /// </summary>
        private IRepoService< SQLiteAsyncConnection > _repo;

        public CredentialService()
        {
            _repo = FreshTinyIoCContainer.Current.Resolve< IRepoService< SQLiteAsyncConnection > >();
        }

        private const string AccountStorePassword = "ACCOUNT_STORE_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Service key under which the single account is found, saved and deleted.
        /// </summary>
        public string AccountName { get; set; }
        /// <summary>
        /// Turns on the SQLite User table in SaveCredentials and is required for DoCredentialsExist
        /// to return true.
        /// </summary>
        public bool UseUserTable { get; set; }

        public string UserName
        {
            get
            {
                var account = CurrentAccount;
                return account?.Username; 
            }
        }

        public string Password
        {
            get
            {
                var account = CurrentAccount;
                // Returns null both when there is no account and when the key is absent.
                return account != null && account.Properties.ContainsKey("Password") ? account.Properties["Password"] : null;
            }
        }

        public string AccessToken
        {
            get
            {
                var account = CurrentAccount;                
                return account != null && account.Properties.ContainsKey("AccessToken") ? account.Properties["AccessToken"] : null;
            }
        }

        public string RefreshToken
        {
            get
            {
                var account = CurrentAccount;
                return account != null && account.Properties.ContainsKey("RefreshToken") ? account.Properties["RefreshToken"] : null;
            }
        }

        public string DeviceId
        {
            get
            {
                var account = CurrentAccount;
                return account != null && account.Properties.ContainsKey("DeviceId") ? account.Properties["DeviceId"] : null;
            }
        }

        /// <summary>
        /// A missing or unparsable UserId both come back as Guid.Empty, since a failed TryParse
        /// leaves returnValue at its default.
        /// </summary>
        public Guid UserId
        {
            get
            {
                var account = CurrentAccount;
                if (account != null && account.Properties.ContainsKey("UserId"))
                {
                    Guid.TryParse(account.Properties["UserId"], out var returnValue);
                    return returnValue;
                }

                return Guid.Empty;
            }
        }

        /// <summary>
        /// Reads back the string written by ValidTo.ToString(), parsed with the current culture;
        /// missing or unparsable values give DateTime.MinValue.
        /// </summary>
        public DateTime TokenExpires
        {
            get
            {
                var account = CurrentAccount;
                if (account != null && account.Properties.ContainsKey("TokenExpires"))
                {
                    DateTime.TryParse(account.Properties["TokenExpires"], out var returnValue);
                    return returnValue;
                }

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Runs the async lookup on the thread pool and blocks until it finishes, so a failure
        /// surfaces wrapped in an AggregateException; each getter pays for a full storage read.
        /// </summary>
        public Account CurrentAccount { get { return  Task.Run(() => GetCurrentAccount()).Result; } }

        public string UniquePerProjectIdentifier
        {
            get
            {
                var account = CurrentAccount;
                return account != null && account.Properties.ContainsKey("UniquePerProjectIdentifier") ? account.Properties["UniquePerProjectIdentifier"] : null;
            }
        }

        /// <summary>
        /// Yields 0 when the value is missing or not an integer.
        /// </summary>
        public int ProjectIdentifierOffset
        {
            get
            {
                var account = CurrentAccount;
                if (account != null && account.Properties.ContainsKey("ProjectIdentifierOffset"))
                {
                    int.TryParse(account.Properties["ProjectIdentifierOffset"], out var returnValue);
                    return returnValue;
                }

                return 0;
            }
        }

        /// <summary>
        /// Takes the first stored account for AccountName, or null when there is none.
        /// </summary>
        public async Task<Account> GetCurrentAccount()
        {
            var account = (await SecureStorageAccountStore.FindAccountsForServiceAsync(AccountName)).FirstOrDefault();
            return account;
        }

        /// <summary>
        /// Does nothing without an existing account. Otherwise it upserts both tokens and
        /// re-derives UserId and TokenExpires from the new access token, while Password, DeviceId
        /// and the project values are kept.
        /// </summary>
        public async Task SaveAccessToken(string userName, string accessToken, string refreshToken)
        {
            var account = await GetCurrentAccount();
            if (account != null)
            {
                    if (account.Properties.ContainsKey("RefreshToken"))
                    {
                        account.Properties["RefreshToken"] = refreshToken;
                    }
                    else
                    {
                        account.Properties.Add("RefreshToken", refreshToken);
                    }

                    if (account.Properties.ContainsKey("AccessToken"))
                    {
                        account.Properties["AccessToken"] = accessToken;
                    }
                    else
                    {
                        account.Properties.Add("AccessToken", accessToken);
                    }

                    var handler = new JwtSecurityTokenHandler();
                    var jsonToken = handler.ReadToken(accessToken) as JwtSecurityToken;

                    // The token's "sub" claim is stored as-is here, whereas SaveCredentials
                    // round-trips it through Guid.
                    var userIdClaim = jsonToken.Claims.FirstOrDefault(o => o.Type == "sub");

                    if (account.Properties.ContainsKey("UserId"))
                    {
                        account.Properties["UserId"] = userIdClaim.Value;
                    }
                    else
                    {
                        account.Properties.Add("UserId", userIdClaim.Value);
                    }

                    if (account.Properties.ContainsKey("TokenExpires"))
                    {
                        account.Properties["TokenExpires"] = jsonToken.ValidTo.ToString();
                    }
                    else
                    {
                        account.Properties.Add("TokenExpires", jsonToken.ValidTo.ToString());
                    }

                    await SecureStorageAccountStore.SaveAsync(account, AccountName);
            }
        }

        /// <summary>
        /// Skipped entirely when the user name or password is blank or whitespace. Otherwise it
        /// rebuilds the account's properties from scratch.
        /// </summary>
        public async Task SaveCredentials(string userName, string password, string accessToken = "", string refreshToken = "")
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
                {
                    var account = await GetCurrentAccount();
                    if (account == null)
                    {
                        account = new Account {Username = userName};
                    }
                    account.Username = userName;

                    // Clearing drops every earlier value, including DeviceId,
                    // UniquePerProjectIdentifier and ProjectIdentifierOffset, which is why the
                    // later Add calls cannot collide with existing keys.
                    account.Properties.Clear();
                    account.Properties.Add("Password", password);
                    // Stored even when empty, because the parameter defaults to an empty string.
                    account.Properties.Add("AccessToken", accessToken);

                    if (!string.IsNullOrEmpty(refreshToken))
                    {
                        account.Properties.Add("RefreshToken", refreshToken);
                    }

                    var userId = Guid.Empty;

                    // With no access token, UserId and TokenExpires are not written and the User
                    // row gets Guid.Empty as its Id.
                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        var handler = new JwtSecurityTokenHandler();
                        var jsonToken = handler.ReadToken(accessToken) as JwtSecurityToken;

                        var userIdClaim = jsonToken.Claims.FirstOrDefault(o => o.Type == "sub");

                        // The Guid constructor throws when "sub" is not a GUID string; the catch
                        // below logs the error and rethrows it.
                        userId = new Guid(userIdClaim.Value);

                        account.Properties.Add("UserId", userId.ToString());
                        account.Properties.Add("TokenExpires", jsonToken.ValidTo.ToString());
                    }

                    // Starts as a fresh random id. Because Clear removed DeviceId, the lookup
                    // below runs whenever UseUserTable is set, and it reuses the first User row's
                    // DeviceId so the id stays the same across logins.
                    var deviceId = Guid.NewGuid().ToString();
                    if (!account.Properties.ContainsKey("DeviceId") && UseUserTable)
                    {
                        var existingUser = await _repo.Database
                            .Table<User>()
                            .FirstOrDefaultAsync();
                        if (existingUser != null && existingUser.DeviceId != null)
                        {
                            deviceId = existingUser.DeviceId;
                        }
                    }

                    account.Properties.Add("DeviceId", deviceId);

                    await SecureStorageAccountStore.SaveAsync(account, AccountName);

                    if (UseUserTable)
                    {
                        // InsertOrReplaceAsync overwrites any row with the same primary key,
                        // keeping the table in step with the saved account.
                        await _repo.Database.InsertOrReplaceAsync(new User
                        {
                            Id = userId,
                            Username = userName,
                            DeviceId = deviceId
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Writes the message and any inner message to the console before rethrowing.
                Console.Write(ex.Message+" - "+ex.InnerException?.Message); 
                throw ex;
            }
        }

        /// <summary>
        /// A no-op without an account. The value lasts until the next SaveCredentials clears the
        /// properties.
        /// </summary>
        public async Task SaveUniquePerProjectIdentifier(string identifier)
        {
            var account = await GetCurrentAccount();
            if (account == null) return;

            if (account.Properties.ContainsKey("UniquePerProjectIdentifier"))
            {
                account.Properties["UniquePerProjectIdentifier"] = identifier;
            }
            else
            {
                account.Properties.Add("UniquePerProjectIdentifier", identifier);
            }

            await SecureStorageAccountStore.SaveAsync(account, AccountName);
        }

        /// <summary>
        /// Stored as a string and parsed back by ProjectIdentifierOffset.
        /// </summary>
        public async Task SaveProjectIdentifierOffset(int offset)
        {
            var account = await GetCurrentAccount();
            if(account == null) return;

            if (account.Properties.ContainsKey("ProjectIdentifierOffset"))
            {
                account.Properties["ProjectIdentifierOffset"] = offset.ToString();
            }
            else
            {
                account.Properties.Add("ProjectIdentifierOffset", offset.ToString());
            }

            await SecureStorageAccountStore.SaveAsync(account, AccountName);
        }

        /// <summary>
        /// TokenClientService.Clear is called only when an account was found to delete.
        /// </summary>
        public  async Task DeleteCredentials()
        {
            var account = await GetCurrentAccount();
            if (account != null)
            {
                await SecureStorageAccountStore.DeleteAsync(AccountName);
                TokenClientService.Clear();
            }
        }

        /// <summary>
        /// Returns true only when an account with a non-empty username exists, UseUserTable is set,
        /// and the User table holds a row whose username matches it case-insensitively through
        /// ToLower. Because &amp;&amp; short-circuits, the database is queried only after the
        /// earlier checks pass, and with UseUserTable off the result is always false.
        /// </summary>
        public async Task<bool> DoCredentialsExist()
        {
            var accounts =  await SecureStorageAccountStore.FindAccountsForServiceAsync(AccountName);
            var acc = accounts.FirstOrDefault();
            return acc != null &&
                   !string.IsNullOrEmpty(acc.Username) &&
                   UseUserTable && 
                   await _repo.Database.Table<User>()
                       .Where(o => o.Username.ToLower() == acc.Username.ToLower())
                       .CountAsync() > 0;
        }
    }
}
