/*
 * Holds three visibility flags for registration form fields and raises PropertyChanged when one of
 * them actually changes, so bound views can refresh.
 */
using System.ComponentModel;

namespace DorveLor.Core.PageModels
{
    public class RegisterPageDisplayPreset : INotifyPropertyChanged
    {
        private bool showVoucherCode;
        private bool showMembershipNo;
        private bool showIdNumber;

        public bool ShowVoucherCode
        {
            get => showVoucherCode;
            set
            {
                // Returning early on an unchanged value suppresses redundant notifications, so
                // setting ShowVoucherCode to true twice raises the event once.
                if (showVoucherCode == value) return;
                // The field is stored before notifying so handlers that read the property see the
                // new value.
                showVoucherCode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowVoucherCode)));
            }
        }
        public bool ShowMembershipNo
        {
            get => showMembershipNo;
            set
            {
                if (showMembershipNo == value) return;
                showMembershipNo = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowMembershipNo)));
            }
        }
        public bool ShowIdNumber
        {
            get => showIdNumber;
            set
            {
                if (showIdNumber == value) return;
                showIdNumber = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowIdNumber)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
