/*
 * When executed, broadcasts a TripDetails MasterNavigationMessage through MessagingCenter, passing
 * the command parameter along unchanged as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class TripDetailsCommand : Command
    {
        public TripDetailsCommand() : base((navigationData) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.TripDetails, NavigationData = navigationData }, "MasterNavigationMessage");
        })
        {
        }
    }
}
