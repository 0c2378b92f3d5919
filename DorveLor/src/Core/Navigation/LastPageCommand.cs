/*
 * When executed, broadcasts a LastPage MasterNavigationMessage through MessagingCenter; any
 * command parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class LastPageCommand : Command
    {
        public LastPageCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.LastPage }, "MasterNavigationMessage");
        })
        {

        }
    }
}
