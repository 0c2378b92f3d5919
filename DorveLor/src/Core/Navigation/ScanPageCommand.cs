/*
 * When executed, broadcasts a ScanPage MasterNavigationMessage through MessagingCenter, passing
 * the command parameter along as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class ScanPageCommand : Command
    {
        public ScanPageCommand() : base((navigationData) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.ScanPage, NavigationData = navigationData }, "MasterNavigationMessage");
        })
        {
        }
    }
}
