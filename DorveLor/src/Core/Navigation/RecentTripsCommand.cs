/*
 * When executed, broadcasts a RecentTrips MasterNavigationMessage through MessagingCenter; any
 * command parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class RecentTripsCommand : Command
    {
        public RecentTripsCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.RecentTrips }, "MasterNavigationMessage");
        })
        {

        }
    }
}
