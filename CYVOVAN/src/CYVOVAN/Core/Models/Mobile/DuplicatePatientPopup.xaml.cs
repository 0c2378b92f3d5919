/*
 * Popup page that lists candidate patients and lets the user pick one or dismiss the list. The
 * page binds to itself, so the host fills Patients and the display strings, subscribes to
 * OnPatientSelected and reads SelectedPatient from this instance when it fires. Choosing a patient
 * raises the event and then pops every open popup. The close button pops only after a confirm
 * dialog, a background tap pops without asking, and the hardware back button is swallowed.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;

namespace CYVOVAN.Core.Models.Mobile
{
    public partial class DuplicatePatientPopup : PopupPage
    {
        public DuplicatePatientPopup()
        {
            InitializeComponent();

            // Makes the XAML bindings resolve against this page's own properties such as Patients,
            // Loading and SelectedPatient.
            BindingContext = this;
        }

        public void Init()
        {
        }

        private ObservableCollection<Patient> _Patient;

        public event EventHandler OnPatientSelected;

        public ObservableCollection<Patient> Patients
        {
            get => _Patient;
            set
            {
                // A collection compares by reference, so assigning the same instance again raises
                // no change; edits inside the collection notify through the collection itself.
                if (Equals(Patients, value))
                    return;

                _Patient = value;
                OnPropertyChanged(nameof(Patients));
            }
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        private bool _loading;

        public bool Loading
        {
            get => _loading;
            set
            {
                if (_loading == value)
                    return;

                _loading = value;
                OnPropertyChanged(nameof(Loading));
            }
        }
        private Patient _selectedPatient;

        public Patient SelectedPatient
        {
            get
            {
                return _selectedPatient;
            }
            set
            {
                if (Equals(_selectedPatient, value))
                    return;

                _selectedPatient = value;
                OnPropertyChanged(nameof(SelectedPatient));

                // Clearing the selection to null only updates the binding; it neither raises the
                // event nor closes anything.
                if (value != null)
                {
                    // The sender is null and the arguments are empty, so handlers must read
                    // SelectedPatient from the popup they subscribed to. The event fires before
                    // the close starts, while the popup is still shown.
                    OnPatientSelected?.Invoke(null, new EventArgs());

                    CloseAllPopup();
                }
            }
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            if (!IsAnimationEnabled) return;
        }

        private string _PatientDisplay;
        public string PatientDisplay
        {
            get => _PatientDisplay;
            set
            {
                if (string.Equals(_PatientDisplay, value, StringComparison.Ordinal))
                    return;

                _PatientDisplay = value;
                OnPropertyChanged(nameof(PatientDisplay));
            }
        }

        private string _PatientDisplayMultiple;
        public string PatientDisplayMultiple
        {
            get => _PatientDisplayMultiple;
            set
            {
                if (string.Equals(_PatientDisplayMultiple, value, StringComparison.Ordinal))
                    return;

                _PatientDisplayMultiple = value;
                OnPropertyChanged(nameof(PatientDisplayMultiple));
            }
        }

        private void OnCloseButtonTapped(object sender, System.EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
                {
                    // The dialog is queued on the main thread and the tap handler returns at once.
                    // Declining leaves the popup open; confirming closes it with SelectedPatient
                    // still null and no event raised. With PatientDisplay "Patient" the title
                    // reads "Create new Patient".
                    var res = await UserDialogs.Instance.ConfirmAsync(
                    new ConfirmConfig
                    {
                        Title = "Create new " + PatientDisplay,
                        Message = "Are you sure you want to create a new " + PatientDisplay + "?",
                        OkText = "Confirm"
                    });

                    if (res)
                        CloseAllPopup();
                });
        }

        protected override bool OnBackgroundClicked()
        {
            // Closes without the confirm dialog the close button uses; the closing itself is done
            // by CloseAllPopup.
            CloseAllPopup();

            return false;
        }

        private async void CloseAllPopup()
        {
            // Fire-and-forget, so callers resume before the pop finishes; it removes every popup
            // on the navigation stack, not just this one.
            await Navigation.PopAllPopupAsync();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override bool OnBackButtonPressed()
        {
            // Prevent hardware back button.
            return true;
        }
    }
}
