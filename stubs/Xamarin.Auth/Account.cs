// Stands in for Xamarin.Auth: the Account the app keeps (as JSON) in its own secure-storage store.
using System.Collections.Generic;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }
}
