/*
 * Exposes the app's FreshMvvm master-detail shell: its containers, the navigation items of the
 * side menu, and calls that switch the listed menu, navigate by page header, replace the detail
 * page or show the menu.
 */
using System;
using System.Collections.ObjectModel;
using FreshMvvm;
using Xamarin.Forms;

namespace Torretec.Interfaces
{
    /// <summary>
    /// The app shell: the side menu with its pages and the detail page shown beside it.
    /// </summary>
    public interface IShellMasterDetailContainer
    {
        bool ConsultationNavigationActive { get; set; }
        bool ShellInit { get; }
        event EventHandler OnShellInit;

        void InitShell(string menuTitle = null, string menuIcon = null);
        FreshMasterDetailNavigationContainer GetMDNavContainer();
        FreshMasterDetailNavigationContainer GetBaseContainer();
        ObservableCollection<INavigationItemModel> GetPageMetaData();
        /// <summary>
        /// All parameters are optional. nav names the NavigationItemTypes menu to list, and the
        /// flags choose whether to set the source and whether the menu opens or is forced closed.
        /// </summary>
        void SetListSource(NavigationItemTypes? nav = null, bool setSource = true, INavigationItemModel selectedNavItem = null, bool openMenu = true, bool forceCloseMenu = false);
        void ExternalNavigateTo(string pageHeader);
        void SetDetailPageExternally(Page page, bool wrapNavigationPage = true);
        void SetIsPresented(bool presented);
        void TriggerBackButtonPressed();
        void PresentMasterDetailContainer();
    }
}
