/*
 * Holds the bindable state of one item on a photo page. Each setter compares against the current
 * value and raises PropertyChanged only on a real change, so repeated assignments of the same
 * value cause no UI refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Torretec.Common.FormBuilder.Models
{
    public class PhotoPageModelItem : INotifyPropertyChanged
    {
        private string _path;
        private Guid _id;
        private bool _isSelected;
        private bool _photoPicked;
        /// <summary>
        /// Defaults to true, so a new item counts as a photo until cleared.
        /// </summary>
        private bool _isPhoto = true;
        /// <summary>
        /// Starts as an empty string rather than null, so bindings show nothing instead of a null
        /// value.
        /// </summary>
        private string _displayName = "";
        private DateTime? _datestamp;

        public string Path
        {
            get => _path;
            set
            {
                // The ordinal comparison is case-sensitive: "a.jpg" and "A.jpg" count as different
                // paths and raise the event.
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

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public bool PhotoPicked
        {
            get => _photoPicked;
            set
            {
                if (_photoPicked == value)
                {
                    return;
                }
                _photoPicked = value;
                OnPropertyChanged();
            }
        }

        public bool IsPhoto
        {
            get => _isPhoto;
            set
            {
                if (_isPhoto == value)
                {
                    return;
                }
                _isPhoto = value;
                OnPropertyChanged();
            }
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (string.Equals(_displayName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _displayName = value;
                OnPropertyChanged();
            }
        }

        public DateTime? Datestamp
        {
            get => _datestamp;
            set
            {
                // Nullable.Equals treats two nulls as equal, so assigning null twice raises the
                // event only the first time.
                if (Nullable.Equals(Datestamp, value))
                {
                    return;
                }
                _datestamp = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this with no
        /// argument. Being virtual, a subclass can intercept every notification.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
