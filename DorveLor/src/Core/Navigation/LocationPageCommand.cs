/*
 * When executed, broadcasts a LocationPage MasterNavigationMessage through MessagingCenter,
 * passing the command parameter, whatever object it is, along as NavigationData.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class LocationPageCommand : Command
    {


        public LocationPageCommand() : base((barcodeViewModel) =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.LocationPage, NavigationData = barcodeViewModel }, "MasterNavigationMessage");
        })
        {

        }
    }
}
