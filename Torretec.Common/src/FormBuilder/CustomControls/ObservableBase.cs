using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Torretec.Common.FormBuilder.CustomControls
{
    /// <summary>
    /// Provides basic infrastructure for notifying clients about changes to the value of a given object.
    /// </summary>
    public class ObservableBase : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies clients about property changes.
        /// </summary>
        /// <param name="propertyName">The name of the property whose value has changed.</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and raises PropertyChanged only when the new value differs by Object.Equals, so
        /// repeated sets of an equal value stay silent. Returns true only when the stored value
        /// actually changed.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Object.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }
    }
}
