/*
 * When executed, broadcasts a RegisterDriver MasterNavigationMessage through MessagingCenter; any
 * command parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class RegisterDriverCommand : Command
    {
        public RegisterDriverCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.RegisterDriver }, "MasterNavigationMessage");
        })
        {

        }
    }
}
