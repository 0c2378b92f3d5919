// Stands in for PCLStorage: files of this machine through System.IO.
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum FileAccess { Read }

    public interface IFile
    {
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default);
    }

    public interface IFileSystem
    {
        Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();
    }

    class LocalFileSystem : IFileSystem
    {
        // No file at the path gives null.
        public Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default) =>
            Task.FromResult<IFile>(File.Exists(path) ? new LocalFile(System.IO.Path.GetFullPath(path)) : null);
    }

    class LocalFile : IFile
    {
        public LocalFile(string path) { Path = path; }

        public string Path { get; }

        /// <summary>
        /// The access argument and token are ignored and the stream is always read-only, while
        /// PCLStorage can open a file for writing.
        /// </summary>
        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default) =>
            Task.FromResult<Stream>(new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read));
    }
}
