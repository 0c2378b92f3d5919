/*
 * When executed, broadcasts a BarCode MasterNavigationMessage through MessagingCenter, passing the
 * command parameter along as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class BarcodePageCommand : Command
    {
        public BarcodePageCommand() : base((navigationData) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.BarCode, NavigationData = navigationData }, "MasterNavigationMessage");
        })
        {

        }
    }
}
