// Stands in for Xamarin.Essentials.FileSystem: the app's data folder on this machine.
using System;
using System.IO;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        // DORVELOR_DATA overrides the folder (tests isolate their data with it).
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DORVELOR_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                        Assembly.GetEntryAssembly()?.GetName().Name ?? "app");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
