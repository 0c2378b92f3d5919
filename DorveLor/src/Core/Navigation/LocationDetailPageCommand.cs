/*
 * When executed, broadcasts a LocationDetailPage MasterNavigationMessage through MessagingCenter,
 * passing the command parameter, whatever object it is, along as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class LocationDetailPageCommand : Command
    {
        public LocationDetailPageCommand() : base((locationViewModel) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.LocationDetailPage, NavigationData = locationViewModel }, "MasterNavigationMessage");
        })
        {
        }
    }
}
