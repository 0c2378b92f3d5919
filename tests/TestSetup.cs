using System;
using System.IO;
using System.Runtime.CompilerServices;
using SQLite;
using Xunit;

// Static state (TokenClientService.Configuration, the IoC container, Forms) is per process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorveLor.Tests
{
    static class TestSetup
    {
        public static string Server => Environment.GetEnvironmentVariable("DORVELOR_SERVER") ?? "http://127.0.0.1:5080";

        // Before any test: the app's data in a fresh temp folder, and SQLite switched to sqlite3mc as the app's start does.
        [ModuleInitializer]
        internal static void Init()
        {
            var data = Path.Combine(Path.GetTempPath(), "dorvelor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("DORVELOR_DATA", data);
            RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle);
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3mc());
        }

        public static string TempFile(string name) => Path.Combine(Environment.GetEnvironmentVariable("DORVELOR_DATA"), Guid.NewGuid().ToString("N") + "-" + name);
    }
}
