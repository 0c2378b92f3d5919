/*
 * When executed, broadcasts a BookTrip MasterNavigationMessage, not one named after this class,
 * passing the command parameter as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class TripCommand : Command
    {
        public TripCommand() : base((navigationData) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.BookTrip, NavigationData = navigationData }, "MasterNavigationMessage");
        })
        {

        }
    }
}
