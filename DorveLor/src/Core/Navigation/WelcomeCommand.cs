/*
 * When executed, broadcasts a Welcome MasterNavigationMessage through MessagingCenter; the command
 * parameter is ignored, leaving NavigationData unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class WelcomeCommand : Command
    {
        public WelcomeCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.Welcome }, "MasterNavigationMessage");
        })
        {

        }
    }
}
