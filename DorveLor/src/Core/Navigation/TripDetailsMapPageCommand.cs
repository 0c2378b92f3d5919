/*
 * When executed, broadcasts a TripDetailsMap MasterNavigationMessage through MessagingCenter,
 * passing the command parameter, whatever object it is, along as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class TripDetailsMapPageCommand : Command
    {
        public TripDetailsMapPageCommand() : base((navigationData) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.TripDetailsMap, NavigationData = navigationData }, "MasterNavigationMessage");
        })
        {

        }
    }
}
