/*
 * When executed, broadcasts a SyncDataPage MasterNavigationMessage through MessagingCenter,
 * passing the command parameter along as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class SyncDataPageCommand : Command
    {
        public SyncDataPageCommand() : base((navigationData) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.SyncDataPage, NavigationData = navigationData }, "MasterNavigationMessage");
        })
        {

        }
    }
}
