/*
 * Turns device network changes into patient online and offline events, while the practitioner
 * events fire only when a caller invokes them. Gaining internet access raises patient-online at
 * once; losing it waits 15 seconds and raises patient-offline only if access has not returned, so
 * brief drops go unreported.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using IPatientPractitionerConnectivity = DorveLor.Core.Providers.Interfaces.IPatientPractitionerConnectivity;

namespace DorveLor.Core.Providers
{
    public class PatientPractitionerConnectivity : IPatientPractitionerConnectivity
    {
        #region Interface Members

        public event EventHandler<object> OnPatientOnline;

        public event EventHandler<object> OnPatientOffline;

        public event EventHandler<object> OnPractitionerOnline;

        public event EventHandler<object> OnPractitionerOffline;
        #endregion

        public PatientPractitionerConnectivity()
        {
            // Reporting starts at construction, and no initial state is raised, so listeners hear
            // nothing until the first change.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.Internet)
                InvokePatientOnline();
            else
                Device.StartTimer(TimeSpan.FromSeconds(15), () =>
                {
                    // Reads the current state rather than e, because e describes the change from
                    // 15 seconds earlier.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        InvokePatientOffline();

                    // Returning false makes the timer fire only once.
                    return false;
                });
        }

        #region Interface Methods
        public void InvokePatientOffline()
        {
            OnPatientOffline?.Invoke(this, EventArgs.Empty);
        }

        public void InvokePatientOnline()
        {
            OnPatientOnline?.Invoke(this, EventArgs.Empty);
        }

        public void InvokePractitionerOffline()
        {
            OnPractitionerOffline?.Invoke(this, EventArgs.Empty);
        }

        public void InvokePractitionerOnline()
        {
            OnPractitionerOnline?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
