/*
 * When executed, broadcasts a TripPaymentWebView MasterNavigationMessage through MessagingCenter,
 * passing the command parameter along as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class WebViewPageCommand : Command
    {
        public WebViewPageCommand() : base((navigationData) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.TripPaymentWebView, NavigationData = navigationData }, "MasterNavigationMessage");
        })
        {

        }
    }
}
