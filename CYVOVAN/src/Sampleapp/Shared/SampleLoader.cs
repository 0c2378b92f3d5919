/*
 * Hides the Acr.UserDialogs loading indicator through one shared instance, created on first use.
 */
using Acr.UserDialogs;

namespace Sampleapp.Shared
{
    /// <summary>
    /// The app's busy indicator.
    /// </summary>
    public class SampleLoader
    {
        static SampleLoader _instance;
        public static SampleLoader Instance => _instance ?? (_instance = new SampleLoader());

        public void Hide()
        {
            // Hides the loading dialog that UserDialogs is showing.
            UserDialogs.Instance.HideLoading();
        }
    }
}
