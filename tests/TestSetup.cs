using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Acr.UserDialogs.Forms;
using SQLite;
using Xunit;
using Xunit.Abstractions;

// Static state (TokenClientService.Configuration, the IoC container, Forms) is per process: one test at a time,
// and the app (collection "App") last, so that no other test changes what it has registered.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("DorveLor.Tests.AppLast", "DorveLor.Tests")]

namespace DorveLor.Tests
{
    static class TestSetup
    {
        public static string Server => Environment.GetEnvironmentVariable("DORVELOR_SERVER");

        // Before any test: the app's data in a fresh temp folder (DORVELOR_DATA, and HOME, whose Documents
        // folder is where SetupContainer puts the database), and SQLite switched to sqlite3mc as the app's start does.
        [ModuleInitializer]
        internal static void Init()
        {
            var data = Path.Combine(Path.GetTempPath(), "dorvelor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "Documents"));
            Environment.SetEnvironmentVariable("DORVELOR_DATA", data);
            Environment.SetEnvironmentVariable("HOME", data);
            // The app reads its server (and Samba) address from here; CI exports it.
            if (Environment.GetEnvironmentVariable("DORVELOR_SERVER") == null)
                Environment.SetEnvironmentVariable("DORVELOR_SERVER", "http://127.0.0.1:5080");
            RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle);
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3mc());
        }

        // An address on this machine with a port nothing listens on, for a test's own HTTP listener.
        public static string FreeLocalUrl()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((System.Net.IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            return url;
        }

        public static string TempFile(string name) => Path.Combine(Environment.GetEnvironmentVariable("DORVELOR_DATA"), Guid.NewGuid().ToString("N") + "-" + name);

        // The app's next dialog with this title (the dialog library holds it open until answered).
        public static async Task<PendingDialog> Dialog(string title, int seconds = 30)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; await Task.Delay(100))
                if (UserDialogs.Open.FirstOrDefault(d => d.Title == title) is PendingDialog dialog)
                    return dialog;
            Assert.Fail($"no dialog '{title}'; open: {string.Join(", ", UserDialogs.Open.Select(d => d.Title + ": " + d.Message))}");
            return null;
        }
    }

    public class AppLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName == "App" ? 1 : 0);
    }

    // Credentials of a signed-in user, for tests that run the sync against their own listener.
    class TestCredentials : Torretec.Interfaces.ICredentialService
    {
        public string AccountName { get; set; } = "test";
        public string UserName => "user";
        public string Password => "pass";
        public string AccessToken => "token";
        public string RefreshToken => "refresh";
        public string DeviceId => "device";
        public Guid UserId { get; } = Guid.NewGuid();
        public DateTime TokenExpires => DateTime.UtcNow.AddHours(1);
        public string UniquePerProjectIdentifier => null;
        public int ProjectIdentifierOffset => 0;
        public Task SaveAccessToken(string userName, string accessToken, string refreshToken) => Task.CompletedTask;
        public Task SaveCredentials(string Username, string Password, string AccessToken = "", string RefreshToken = "") => Task.CompletedTask;
        public Task SaveUniquePerProjectIdentifier(string identifier) => Task.CompletedTask;
        public Task SaveProjectIdentifierOffset(int offset) => Task.CompletedTask;
        public Task DeleteCredentials() => Task.CompletedTask;
        public Task<bool> DoCredentialsExist() => Task.FromResult(true);
    }
}
