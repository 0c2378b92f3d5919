// Stands in for Xamarin.Plugin.FilePicker: the picked file is the one the host names in CrossFilePicker.NextFile, copied into the app's data folder; none named = cancelled.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath, string fileName)
        {
            FilePath = filePath;
            FileName = fileName;
        }

        public string FileName { get; }
        public string FilePath { get; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new FilePickerImplementation();

        // Set by the host (or a test) to the file the next pick returns; it is used once.
        public static string NextFile { get; set; }
    }

    class FilePickerImplementation : IFilePicker
    {
        public async Task<FileData> PickFile()
        {
            var source = CrossFilePicker.NextFile;
            CrossFilePicker.NextFile = null;
            if (string.IsNullOrEmpty(source)) return null;
            if (!File.Exists(source)) throw new FileNotFoundException("The named file does not exist", source);
            var dir = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Picked", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var target = Path.Combine(dir, Path.GetFileName(source));
            File.Copy(source, target);
            return new FileData(target, Path.GetFileName(source));
        }
    }
}
