/*
 * When executed, broadcasts a DriverHome MasterNavigationMessage through MessagingCenter; any
 * command parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class DriverHomePageCommand : Command
    {


        public DriverHomePageCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.DriverHome }, "MasterNavigationMessage");
        })
        {

        }
    }
}
