/*
 * When executed, broadcasts a Logout MasterNavigationMessage through MessagingCenter; any command
 * parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    using Xamarin.Forms;

    public class LogOffCommand : Command
    {
        public LogOffCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.Logout }, "MasterNavigationMessage");
        })
        {
        }
    }
}
