/*
 * When executed, broadcasts a ScholarHome MasterNavigationMessage through MessagingCenter; any
 * command parameter is ignored and NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class ScholarHomePageCommand : Command
    {
        public ScholarHomePageCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.ScholarHome }, "MasterNavigationMessage");
        })
        {

        }
    }
}
