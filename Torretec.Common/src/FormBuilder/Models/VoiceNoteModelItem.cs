/*
 * Holds the bindable state of one recorded voice note. Duration has no text form of its own, so
 * its setter also raises a notification for sDuration, keeping bindings on the formatted text up
 * to date.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Torretec.Common.FormBuilder.Models
{
    public class VoiceNoteModelItem : INotifyPropertyChanged
    {
        private string _path;
        private Guid _id;
        private TimeSpan? _duration;

        public string Path
        {
            get => _path;
            set
            {
                if (string.Equals(_path, value, StringComparison.Ordinal))
                {
                    return;
                }
                _path = value;
                OnPropertyChanged();
            }
        }

        public Guid Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }
                _id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The "mm\:ss" format uses only the minutes and seconds parts: 65 seconds gives "01:05",
        /// and 1 h 2 min 3 s gives "02:03". Null gives "00:00".
        /// </summary>
        public string sDuration
        {
            get
            {
                if (!Duration.HasValue)
                {
                    return "00:00";
                }

                return Duration.Value.ToString("mm\\:ss");
            }

        }

        public TimeSpan? Duration
        {
            get => _duration;
            set
            {
                // Nullable.Equals treats two nulls as equal, so repeating null raises nothing.
                if (Nullable.Equals(Duration, value))
                {
                    return;
                }
                _duration = value;
                // sDuration is computed and has no setter, so it is notified here together with
                // Duration.
                OnPropertyChanged(nameof(sDuration));
                OnPropertyChanged();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
