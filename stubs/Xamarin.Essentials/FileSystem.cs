// Stands in for Xamarin.Essentials.FileSystem: the app's data folder on this machine.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        // A folder of the app under the user's local app data; DORVELOR_DATA overrides it (tests isolate their data with it).
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DORVELOR_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DorveLor");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
