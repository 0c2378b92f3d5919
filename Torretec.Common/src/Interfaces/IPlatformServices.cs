using System;
using System.Threading.Tasks;

namespace Torretec.Interfaces
{
    /// <summary>
    /// Records and plays voice notes on the device.
    /// </summary>
    public interface IAudioService
    {
        event EventHandler<bool> OnFinishedPlayingEvent;
        void InitRecoreder(string fileName);
        void StartRecorder();
        void StopRecorder();
        string GetVoiceNotePathOnPhone(string fileName);
        string GetVoiceNoteLength(string filePath);
        void PlayVoiceNote(string filePath);
        void StopVoiceNote();
    }

    /// <summary>
    /// Device helpers: where a stored file really lives, and closing the app.
    /// </summary>
    public interface IMobileHelper
    {
        string GetCorrectPathForFile(string path);
        void TerminateApp();
    }

    /// <summary>
    /// Saves files into the app's folder and opens them with the device's viewer.
    /// </summary>
    public interface IFileProvider
    {
        Task<string> SaveFileToAppFolder(byte[] data, string fileName);
        void OpenFile(string filePath);
    }

    /// <summary>
    /// Hides the on-screen keyboard.
    /// </summary>
    public interface IKeyboardActions
    {
        void HideKeyboard();
    }

    /// <summary>
    /// The video call screen of a consultation.
    /// </summary>
    public interface IVideoCallProvider
    {
        bool IsOpen { get; }
        bool IsVideoConsultation { get; set; }
        /// <summary>
        /// Raised (also by pages) when the user asks to continue the consultation by text.
        /// </summary>
        EventHandler<object> OnRequestTextConsultation { get; set; }
        event EventHandler OnClose;
        void Initialise(params object[] args);
        void Start();
    }
}
