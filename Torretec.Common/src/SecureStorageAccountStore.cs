using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Essentials;


namespace Torretec.Common
{
    /// <summary>
    /// Persists accounts in the device's secure storage.
    /// </summary>
    public class SecureStorageAccountStore
    {
        /// <summary>
        /// Saves an account to the device's secure storage.
        /// Logged in user account can be accessed after app restarts when calling <see cref="FindAccountsForServiceAsync(string)" />.
        /// </summary>
        /// <param name="account">account that will be persisted.</param>
        /// <param name="serviceId">identifies profiles account.</param>
        public static async Task SaveAsync(Account account, string serviceId)
        {
            // A null account is ignored and nothing is written.
            if(account == null)
            {
                return;
            }
            // Keeps one entry per Username; a newer save replaces the older entry and goes to the
            // end of the list.
            List<Account> accounts = await FindAccountsForServiceAsync(serviceId);
            foreach (Account item in accounts
                .Where(a => a.Username == account.Username)
                .ToList())
            {
                accounts.Remove(item);
            }
            accounts.Add(account);

            string value = JsonConvert.SerializeObject(accounts);

            await SecureStorage.SetAsync(serviceId, value);
        }

        /// <summary>
        /// Persists an empty list of accounts to the device's secure storage.
        /// </summary>
        public static async Task DeleteAsync(string serviceId)
        {
            string value = JsonConvert.SerializeObject(new List<Account>());
            await SecureStorage.SetAsync(serviceId, value);
        }

        /// <summary>
        /// Returns all the accounts saved for a given app. It will pull the data from device's secure storage. 
        /// </summary>
        /// <returns>The accounts saved, or an empty list if no accounts exist.</returns>
        /// <param name="serviceId">The service identifier.</param>
        public static async Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            string data = await SecureStorage.GetAsync(serviceId);
            try
            {
                // A missing key, unreadable JSON or a JSON null all end in the catch and yield an
                // empty list; the next save then overwrites the stored data.
                return JsonConvert.DeserializeObject<List<Account>>(data)
                    .Where(o => o != null)
                    .ToList();
            }
            catch
            {
            }
            return new List<Account>();
        }

        public static async Task MigrateAllAccountsAsync(string serviceId, IEnumerable<Account> accountStoreAccounts)
        {
            // The flag is written before merging, so the merge runs at most once even if a later
            // step throws.
            string data = await SecureStorage.GetAsync("XamarinAuthAccountStoreMigrated");
            if (data != null && data == "1")
            {
                return;
            }

            await SecureStorage.SetAsync("XamarinAuthAccountStoreMigrated", "1");

            var accounts = await FindAccountsForServiceAsync(serviceId);
            foreach (var item in accountStoreAccounts)
            {
                // On a Username clash the account already in secure storage wins.
                if (!accounts.Any(a => a.Username == item.Username))
                {
                    accounts.Add(item);
                }
            }

            string value = JsonConvert.SerializeObject(accounts);
            await SecureStorage.SetAsync(serviceId, value);
        }
    }

}
