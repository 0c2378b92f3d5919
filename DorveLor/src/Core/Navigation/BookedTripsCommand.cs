/*
 * When executed, broadcasts a BookedTrips MasterNavigationMessage through MessagingCenter; any
 * command parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class BookedTripsCommand : Command
    {
        public BookedTripsCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.BookedTrips }, "MasterNavigationMessage");
        })
        {

        }
    }
}
