/*
 * When executed, broadcasts a Tutorial MasterNavigationMessage through MessagingCenter; any
 * command parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class TutorialCommand : Command
    {
        public TutorialCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.Tutorial }, "MasterNavigationMessage");
        })
        {

        }
    }
}
