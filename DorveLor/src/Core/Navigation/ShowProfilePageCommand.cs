/*
 * When executed, broadcasts a Profile MasterNavigationMessage through MessagingCenter; any command
 * parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class ShowProfilePageCommand : Command
    {


        public ShowProfilePageCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.Profile }, "MasterNavigationMessage");
        })
        {

        }
    }
}
