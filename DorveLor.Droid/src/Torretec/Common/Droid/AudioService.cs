/*
 * Lets the app's audio calls run without device audio. InitRecoreder resolves a path in the sound
 * folder, StartRecorder only logs that path, and StopRecorder forgets it. PlayVoiceNote logs a
 * line, then raises OnFinishedPlayingEvent with true once the note's length has passed. That
 * length comes from the WAV header, so the delay matches the m:ss text that GetVoiceNoteLength
 * returns. StopVoiceNote raises the same event with false at once.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Torretec.Interfaces;

namespace Torretec.Common.Droid
{
    /// <summary>
    /// This machine has no microphone or speaker for the app: recording writes nothing and playing
    /// only waits the note's length, and both say so on the console.
    /// </summary>
    public class AudioService : IAudioService
    {
        private readonly string _soundFolder;
        private readonly string _appName;
        private string _recording;

        public event EventHandler<bool> OnFinishedPlayingEvent;

        public AudioService(string soundFolder, string appName)
        {
            _soundFolder = soundFolder;
            _appName = appName;
        }

        public void InitRecoreder(string fileName)
        {
            // Also creates the sound folder, through GetVoiceNotePathOnPhone.
            _recording = GetVoiceNotePathOnPhone(fileName);
        }

        public void StartRecorder()
        {
            Console.WriteLine($"{_appName}: no audio recorder on this machine; {_recording} is not recorded");
        }

        public void StopRecorder()
        {
            // Clears the path, so a StartRecorder that follows with no new InitRecoreder logs an
            // empty name.
            _recording = null;
        }

        public string GetVoiceNotePathOnPhone(string fileName)
        {
            // CreateDirectory leaves an existing folder as it is, so every call can run it.
            Directory.CreateDirectory(_soundFolder);
            return Path.Combine(_soundFolder, fileName);
        }

        /// <summary>
        /// The length of a WAV file as m:ss, read from its header; 0:00 for anything else.
        /// </summary>
        public string GetVoiceNoteLength(string filePath)
        {
            // The m:ss format keeps only the minutes below an hour. A 95-second note gives 1:35,
            // and 3,700 s gives 1:40.
            return Length(filePath).ToString(@"m\:ss");
        }

        public void PlayVoiceNote(string filePath)
        {
            Console.WriteLine($"{_appName}: no audio output on this machine; {filePath} is not played");
            // A missing or non-WAV file gives a zero delay, so the finish event fires almost at
            // once.
            Task.Delay(Length(filePath)).ContinueWith(t => OnFinishedPlayingEvent?.Invoke(this, true));
        }

        public void StopVoiceNote()
        {
            OnFinishedPlayingEvent?.Invoke(this, false);
        }

        private static TimeSpan Length(string filePath)
        {
            // With no path or no file, the length is zero rather than an exception.
            if (filePath == null || !File.Exists(filePath))
                return TimeSpan.Zero;
            using (var reader = new BinaryReader(File.OpenRead(filePath)))
            {
                // 44 bytes is the canonical WAV header size. Shorter files, or files not starting
                // with RIFF, count as length zero.
                if (reader.BaseStream.Length < 44 || new string(reader.ReadChars(4)) != "RIFF")
                    return TimeSpan.Zero;
                // In a canonical PCM header, offset 28 holds the byte rate in bytes per second,
                // read little-endian by ReadInt32.
                reader.BaseStream.Position = 28;
                var byteRate = reader.ReadInt32();
                // Everything after the 44-byte header counts as audio data. For example, a
                // 176,444-byte file at a byte rate of 88,200 gives (176,444 − 44) / 88,200 = 2 s.
                return byteRate > 0 ? TimeSpan.FromSeconds((double)(reader.BaseStream.Length - 44) / byteRate) : TimeSpan.Zero;
            }
        }
    }
}
