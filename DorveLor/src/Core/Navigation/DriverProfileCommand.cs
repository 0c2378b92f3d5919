/*
 * When executed, broadcasts a DriverProfile MasterNavigationMessage through MessagingCenter,
 * passing the command parameter along as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class DriverProfileCommand : Command
    {
        public DriverProfileCommand() : base((navigationData) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.DriverProfile, NavigationData = navigationData }, "MasterNavigationMessage");
        })
        {

        }
    }
}
