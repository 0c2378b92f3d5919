/*
 * When executed, broadcasts a LoginExistingUser MasterNavigationMessage through MessagingCenter;
 * any command parameter is ignored, so NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class LoginExistingUserCommand : Command
    {

        public LoginExistingUserCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.LoginExistingUser }, "MasterNavigationMessage");
        })
        {

        }
    }
}
