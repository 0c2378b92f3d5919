/*
 * When executed, broadcasts a ScholarPage MasterNavigationMessage through MessagingCenter, passing
 * the command parameter, whatever it is, along as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class ScholarPageCommand : Command
    {
        public ScholarPageCommand() : base((scholar) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.ScholarPage, NavigationData = scholar }, "MasterNavigationMessage");
        })
        {
        }
    }
}
