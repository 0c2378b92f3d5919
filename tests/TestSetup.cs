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
}
