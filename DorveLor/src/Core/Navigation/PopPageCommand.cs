/*
 * When executed, broadcasts a PopPage MasterNavigationMessage through MessagingCenter; the command
 * parameter is ignored, leaving NavigationData unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class PopPageCommand : Command
    {
        public PopPageCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.PopPage }, "MasterNavigationMessage");
        })
        {

        }
    }
}
