/*
 * Defines a video picker that asynchronously returns a string for the chosen video, and a
 * controller holding playback status and duration.
 */
using System;
using System.Threading.Tasks;

namespace FormsVideoLibrary
{
    public interface IVideoPicker
    {
        Task<string> GetVideoFileAsync();
    }

    public interface IVideoPlayerController
    {
        VideoStatus Status { get; set; }

        TimeSpan Duration { get; set; }

    }

    public enum VideoStatus
    {
        NotReady,
        Playing,
        Paused
    }
}
