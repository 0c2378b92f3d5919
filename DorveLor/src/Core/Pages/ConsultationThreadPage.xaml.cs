/*
 * Shows a connection-status banner on a consultation page while either the patient or the
 * practitioner is offline. On appearing, the page resolves the connectivity service from the
 * FreshMvvm container and subscribes to its four online and offline events. On disappearing it
 * resolves the service again and removes the same handlers, so events reach the page only while it
 * is shown. Each handler records one side's state in a flag and calls ToggleView, which rebuilds
 * the banner from both flags on the main thread.
 */
using FreshMvvm;
using DorveLor.Core.Providers.Interfaces;
using Telerik.XamarinForms.ConversationalUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace DorveLor.Core.Pages
{
    public partial class ConsultationThreadPage : ContentPage
    {
        /// <summary>
        /// Assigned again on each OnAppearing and OnDisappearing; the event handlers below do not
        /// read it.
        /// </summary>
        IPatientPractitionerConnectivity _patientPractitionerConnectivityHandler;

        /// <summary>
        /// Both flags survive across appear and disappear cycles; only the connectivity events
        /// change them, and ToggleView reads the two together.
        /// </summary>
        bool userIsOffline = false;
        bool practitionerIsOffline = false;

        public ConsultationThreadPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                _patientPractitionerConnectivityHandler = FreshMvvm.FreshIOC.Container.Resolve<IPatientPractitionerConnectivity>();
                if (_patientPractitionerConnectivityHandler != null)
                {
                    // Each subscription added here needs a matching removal in OnDisappearing, or
                    // the service keeps a reference to the page and calls it after it is hidden.
                    _patientPractitionerConnectivityHandler.OnPatientOffline += _patientPractitionerConnectivityHandler_OnPatientOffline;
                    _patientPractitionerConnectivityHandler.OnPatientOnline += _patientPractitionerConnectivityHandler_OnPatientOnline;

                    _patientPractitionerConnectivityHandler.OnPractitionerOffline += _patientPractitionerConnectivityHandler_OnPractitionerOffline;
                    _patientPractitionerConnectivityHandler.OnPractitionerOnline += _patientPractitionerConnectivityHandler_OnPractitionerOnline;
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                _patientPractitionerConnectivityHandler = FreshMvvm.FreshIOC.Container.Resolve<IPatientPractitionerConnectivity>();
                if (_patientPractitionerConnectivityHandler != null)
                {
                    _patientPractitionerConnectivityHandler.OnPatientOffline -= _patientPractitionerConnectivityHandler_OnPatientOffline;
                    _patientPractitionerConnectivityHandler.OnPatientOnline -= _patientPractitionerConnectivityHandler_OnPatientOnline;

                    _patientPractitionerConnectivityHandler.OnPractitionerOffline -= _patientPractitionerConnectivityHandler_OnPractitionerOffline;
                    _patientPractitionerConnectivityHandler.OnPractitionerOnline -= _patientPractitionerConnectivityHandler_OnPractitionerOnline;
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Each handler sets one flag and rebuilds the whole banner, so only the latest value of
        /// each flag matters, not the order in which events arrive.
        /// </summary>
        private void _patientPractitionerConnectivityHandler_OnPractitionerOnline(object sender, object e)
        {
            practitionerIsOffline = false;
            ToggleView();
        }

        private void _patientPractitionerConnectivityHandler_OnPractitionerOffline(object sender, object e)
        {
            practitionerIsOffline = true;
            ToggleView();
        }

        private void _patientPractitionerConnectivityHandler_OnPatientOnline(object sender, object e)
        {
            userIsOffline = false;
            ToggleView();
        }

        private void _patientPractitionerConnectivityHandler_OnPatientOffline(object sender, object e)
        {
            userIsOffline = true;
            ToggleView();
        }

        /// <summary>
        /// The patient's own state takes precedence: with both flags true the banner reads "Your
        /// connection has been lost", and it hides only when both flags are false.
        /// </summary>
        private void ToggleView()
        {

            // Label and container changes are posted to the UI thread, so the handlers can be
            // raised from any thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (!userIsOffline && !practitionerIsOffline)
                {
                    connectionStatus_container.IsVisible = false;
                }
                else if (userIsOffline)
                {
                    lbl_connectionStatus.Text = "Your connection has been lost";
                    connectionStatus_container.IsVisible = true;
                }
                else if (practitionerIsOffline)
                {
                    lbl_connectionStatus.Text = "Your practitioner has disconnected";
                    connectionStatus_container.IsVisible = true;
                }
            });


        }


    }
}
