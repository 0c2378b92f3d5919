/*
 * When executed, broadcasts a ScheduledTrips MasterNavigationMessage through MessagingCenter; any
 * command parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class ScheduledTripsCommand : Command
    {
        public ScheduledTripsCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.ScheduledTrips }, "MasterNavigationMessage");
        })
        {

        }
    }
}
