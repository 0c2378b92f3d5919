/*
 * When executed, broadcasts a DriverStatsHistory MasterNavigationMessage through MessagingCenter;
 * any command parameter is ignored, so NavigationData stays unset.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Navigation
{
    public class DriverStatsHistoryCommand : Command
    {
        public DriverStatsHistoryCommand() : base(() =>
        {
            MessagingCenter.Send(new MasterNavigationMessage() { NavigationType = MasterNaviationType.DriverStatsHistory }, "MasterNavigationMessage");
        })
        {

        }
    }
}
