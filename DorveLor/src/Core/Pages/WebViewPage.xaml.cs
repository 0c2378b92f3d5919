/*
 * Hosts a web view whose navigation events show a loading spinner and copy its back/forward
 * availability into the bound WebViewPageModel, while mailto links go to the system launcher
 * instead. Tap handlers step through the web view's history.
 */
using System;
using DorveLor.Core.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        public WebViewPage()
        {
            InitializeComponent();
        }

        public async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // A mailto URL that the launcher cannot open is not cancelled and falls through to
            // normal loading below.
            if (e.Url.StartsWith("mailto"))
            {
                if (await Xamarin.Essentials.Launcher.CanOpenAsync(e.Url))
                {
                    e.Cancel = true;
                    await Xamarin.Essentials.Launcher.OpenAsync(e.Url);
                    return;
                }
            }

            // The spinner stays up until OnNavigated hides it. The back/forward flags are read at
            // the start of each navigation.
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;

            ((WebViewPageModel)BindingContext).CanGoForward = webView.CanGoForward;
            ((WebViewPageModel)BindingContext).CanGoBack = webView.CanGoBack;
        }

        public void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            activityIndicator.IsVisible = false;
            activityIndicator.IsRunning = false;
        }

        private void TapGestureRecognizer_Tapped_Back(object sender, EventArgs e)
        {
            // The guard makes taps do nothing when there is no history in that direction.
            if (webView.CanGoBack)
                webView.GoBack();
        }

        private void TapGestureRecognizer_Tapped_Forward(object sender, EventArgs e)
        {
            if (webView.CanGoForward)
                webView.GoForward();
        }
    }
}
