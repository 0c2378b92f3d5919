/*
 * Saves bytes under the app data folder and hands files to the system's default viewer through
 * Xamarin.Essentials.
 */
using System.IO;
using System.Threading.Tasks;
using Torretec.Interfaces;
using Xamarin.Essentials;

namespace Torretec.Common.Droid
{
    public class FileProvider : IFileProvider
    {
        public async Task<string> SaveFileToAppFolder(byte[] data, string fileName)
        {
            // fileName is combined as given, and WriteAllBytesAsync overwrites any existing file
            // of that name.
            var path = Path.Combine(FileSystem.AppDataDirectory, fileName);
            await File.WriteAllBytesAsync(path, data);
            return path;
        }

        public void OpenFile(string filePath)
        {
            Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(filePath) });
        }
    }
}
