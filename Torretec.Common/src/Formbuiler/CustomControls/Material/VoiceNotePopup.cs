/*
 * Records a new voice note, or plays or deletes an existing one, switching which buttons show as
 * the state changes. A fresh popup shows Record; StartRecording swaps it for Stop, and
 * StopRecording builds VoiceNote from the saved file and shows Play and Delete. Init, called
 * before the popup is shown, opens it on an existing note instead. Close stops any running
 * recording so it is kept, then raises OnClose; Delete raises OnDelete. Both stop playback and
 * close every popup.
 */
using System;
using System.Globalization;
using FreshTinyIoC;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Xamarin.Forms;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    /// <summary>
    /// Popup to record a voice note, or play or delete the one it was opened with. VoiceNote holds
    /// the note when the popup closes; OnClose and OnDelete tell the owner.
    /// </summary>
    public class VoiceNotePopup : PopupPage
    {
        readonly IAudioService _audio;
        readonly Label _status;
        readonly Button _record, _stop, _play, _delete;
        /// <summary>
        /// Set anew by each StartRecording and read back by StopRecording to find the saved file.
        /// </summary>
        string _audioFileName;
        /// <summary>
        /// Lets Close stop a recording that is still running.
        /// </summary>
        bool _recording;

        public event EventHandler OnClose;
        public event EventHandler OnDelete;

        public VoiceNoteModelItem VoiceNote { get; private set; }

        public VoiceNotePopup()
        {
            _audio = FreshTinyIoCContainer.Current.Resolve<IAudioService>();
            _status = new Label { HorizontalTextAlignment = TextAlignment.Center, Text = "Voice note" };
            _record = new Button { Text = "Record" };
            _stop = new Button { Text = "Stop", IsVisible = false };
            _play = new Button { Text = "Play", IsVisible = false };
            _delete = new Button { Text = "Delete", IsVisible = false };
            var close = new Button { Text = "Close" };

            _record.Clicked += (s, e) => StartRecording();
            _stop.Clicked += (s, e) => StopRecording();
            // Play is shown only once VoiceNote is set, either by Init with a path or by
            // StopRecording.
            _play.Clicked += (s, e) => _audio.PlayVoiceNote(VoiceNote.Path);
            _delete.Clicked += async (s, e) =>
            {
                _audio.StopVoiceNote();
                // Delete leaves VoiceNote as it is; removing the note is left to the OnDelete
                // handler.
                OnDelete?.Invoke(this, EventArgs.Empty);
                await PopupNavigation.Instance.PopAllAsync();
            };
            close.Clicked += async (s, e) =>
            {
                if (_recording)
                    StopRecording();
                _audio.StopVoiceNote();
                OnClose?.Invoke(this, EventArgs.Empty);
                await PopupNavigation.Instance.PopAllAsync();
            };

            Content = new Frame
            {
                Margin = 20, Padding = 15, BackgroundColor = Color.White, VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout { Children = { _status, _record, _stop, _play, _delete, close } }
            };
        }

        /// <summary>
        /// Opens the popup on an existing note, to play or delete it.
        /// </summary>
        public void Init(VoiceNoteModelItem voiceNote)
        {
            VoiceNote = voiceNote;
            _status.Text = voiceNote.sDuration;
            _record.IsVisible = false;
            // Play and Delete show only when the note has a path. Record stays hidden either way,
            // so a popup opened on a note cannot record.
            _play.IsVisible = _delete.IsVisible = !string.IsNullOrEmpty(voiceNote.Path);
        }

        void StartRecording()
        {
            // Each recording gets a new GUID name, so recording again makes a separate file.
            _audioFileName = Guid.NewGuid() + ".wav";
            _audio.InitRecoreder(_audioFileName);
            _audio.StartRecorder();
            _recording = true;
            _status.Text = "Recording";
            _record.IsVisible = false;
            _stop.IsVisible = true;
        }

        void StopRecording()
        {
            _audio.StopRecorder();
            _recording = false;
            var path = _audio.GetVoiceNotePathOnPhone(_audioFileName);
            // GetVoiceNoteLength must return mm:ss text: "01:05" gives a Duration of 1 minute 5
            // seconds, and any other form makes ParseExact throw a FormatException.
            VoiceNote = new VoiceNoteModelItem
            {
                Id = Guid.NewGuid(),
                Path = path,
                Duration = TimeSpan.ParseExact(_audio.GetVoiceNoteLength(path), "mm\\:ss", CultureInfo.CurrentCulture)
            };
            _status.Text = VoiceNote.sDuration;
            _stop.IsVisible = false;
            _play.IsVisible = _delete.IsVisible = true;
        }
    }
}
