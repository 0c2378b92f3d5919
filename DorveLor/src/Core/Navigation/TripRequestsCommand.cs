/*
 * When executed, broadcasts a TripRequests MasterNavigationMessage through MessagingCenter; any
 * command parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class TripRequestsCommand : Command
    {
        public TripRequestsCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.TripRequests }, "MasterNavigationMessage");
        })
        {

        }
    }
}
