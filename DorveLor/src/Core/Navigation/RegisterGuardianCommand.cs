/*
 * When executed, broadcasts a RegisterGuardian MasterNavigationMessage through MessagingCenter;
 * any command parameter is ignored, so NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class RegisterGuardianCommand : Command
    {
        public RegisterGuardianCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.RegisterGuardian }, "MasterNavigationMessage");
        })
        {

        }
    }
}
