// Stands in for Xam.Plugin.Media: the camera or gallery gives the file the host names in CrossMedia.NextFile, copied into the app's data folder; none named = cancelled.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Medium = 1, Large = 2 }

    public enum VideoQuality { Low = 0, Medium = 1 }

    public class StoreCameraMediaOptions
    {
        public bool SaveMetaData { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class PickMediaOptions
    {
        public bool SaveMetaData { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class StoreVideoOptions
    {
        public int CompressionQuality { get; set; }
        public VideoQuality Quality { get; set; }
        public TimeSpan DesiredLength { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        // Set by the host (or a test) to the file the next capture or pick returns; it is used once.
        public static string NextFile { get; set; }
    }

    class MediaImplementation : IMedia
    {
        /// <summary>
        /// Only options.Name is read, for the copy's file name. PhotoSize, MaxWidthHeight,
        /// CompressionQuality, SaveToAlbum and the pick and video options are ignored, so the file
        /// arrives unscaled and unrecompressed, unlike the plugin, which resizes and compresses as
        /// asked.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Take("Pictures", options?.Name);

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Take("Pictures", null);

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => Take("Movies", null);

        static async Task<MediaFile> Take(string folder, string name)
        {
            var source = CrossMedia.NextFile;
            CrossMedia.NextFile = null;
            if (string.IsNullOrEmpty(source)) return null;
            if (!File.Exists(source)) throw new FileNotFoundException("The named media file does not exist", source);
            var dir = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, folder);
            Directory.CreateDirectory(dir);
            var target = Path.Combine(dir, (string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString() : Path.GetFileNameWithoutExtension(name)) + Path.GetExtension(source));
            File.Copy(source, target, true);
            return new MediaFile(target);
        }
    }
}
