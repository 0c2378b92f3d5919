/*
 * Takes or picks a photo, or records a video, and returns it asynchronously as a media plugin
 * MediaFile. The overloads without options leave the choice of options to the implementation.
 */
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Torretec.Interfaces
{
    /// <summary>
    /// Takes or picks photos and videos.
    /// </summary>
    public interface IMediaProvider
    {
        int VideoCompression { get; set; }
        VideoQuality VideoQuality { get; set; }
        Task<MediaFile> TakePhoto();
        Task<MediaFile> TakePhoto(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhoto();
        Task<MediaFile> PickPhoto(PickMediaOptions options);
        Task<MediaFile> TakeVideo();
    }
}
