/*
 * When executed, broadcasts a GuardianHome MasterNavigationMessage through MessagingCenter; any
 * command parameter is ignored, so NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class GuardianHomePageCommand : Command
    {
        public GuardianHomePageCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.GuardianHome }, "MasterNavigationMessage");
        })
        {

        }
    }
}
