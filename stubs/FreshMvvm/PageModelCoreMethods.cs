// Stand-in for FreshMvvm's PageModelCoreMethods: pushes and pops pages on the Forms navigation of the page model's page.
using System.Linq;
using System.Threading.Tasks;
using FreshTinyIoC;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FreshMvvm
{
    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        readonly Page _currentPage;
        readonly FreshBasePageModel _currentPageModel;

        public PageModelCoreMethods(Page currentPage, FreshBasePageModel pageModel)
        {
            _currentPage = currentPage;
            _currentPageModel = pageModel;
        }

        // Page.DisplayActionSheet's message ("Xamarin.ShowActionSheet" + ActionSheetArguments) is the held sheet: the host answers it with SetResult.
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var args = new ActionSheetArguments(title, cancel, destruction, buttons);
            MessagingCenter.Send(_currentPage, Page.ActionSheetSignalName, args);
            return args.Result.Task;
        }

        public Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel
        {
            return PushPageModel<T>(null, false, animate);
        }

        public async Task PushPageModel<T>(object data, bool modal = false, bool animate = true, bool addToHistory = true) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            var pageModel = (FreshBasePageModel)page.BindingContext;
            pageModel.PreviousPageModel = _currentPageModel;
            pageModel.CurrentNavigationServiceName = _currentPageModel.CurrentNavigationServiceName;

            // A non-modal push goes onto the NavigationPage that holds the current page, when
            // there is one. Only modal pushes, or pages outside such a stack, go through the named
            // navigation service, which FreshMvvm always uses.
            var navigationPage = modal ? null : ParentNavigationPage(_currentPage);
            if (navigationPage != null)
                await navigationPage.PushAsync(page, animate);
            else
                await NavigationService().PushPage(page, pageModel, modal, animate);

            // Without history the pushing page leaves the stack, so going back skips it.
            if (!addToHistory && navigationPage != null && navigationPage.Navigation.NavigationStack.Contains(_currentPage))
                navigationPage.Navigation.RemovePage(_currentPage);

            ((IPageController)_currentPage).SendDisappearing();
            ((IPageController)page).SendAppearing();
        }

        public Task PopPageModel(bool modal = false, bool animate = true)
        {
            return Pop(modal, animate);
        }

        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            await Pop(modal, animate);
            _currentPageModel.PreviousPageModel?.ReverseInit(data);
        }

        public async Task PopToRoot(bool animate)
        {
            var navigationPage = ParentNavigationPage(_currentPage);
            var top = navigationPage?.CurrentPage ?? _currentPage;
            if (navigationPage != null)
                await navigationPage.PopToRootAsync(animate);
            else
                await NavigationService().PopToRoot(animate);
            ((IPageController)top).SendDisappearing();
            if (navigationPage?.CurrentPage != null) ((IPageController)navigationPage.CurrentPage).SendAppearing();
        }

        public void SwitchOutRootNavigation(string navigationServiceName)
        {
            var root = (Page)FreshTinyIoCContainer.Current.Resolve(typeof(IFreshNavigationService), navigationServiceName);
            var old = Application.Current.MainPage;
            if (old == root) return;
            if (old != null) ((IPageController)old).SendDisappearing();
            Application.Current.MainPage = root;
            ((IPageController)root).SendAppearing();
        }

        async Task Pop(bool modal, bool animate)
        {
            var navigationPage = ParentNavigationPage(_currentPage);
            // A non-modal pop uses the page's own stack when it holds more than one page, and only
            // otherwise the named navigation service, which FreshMvvm always uses.
            var withinStack = !modal && navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1;
            if (withinStack)
                await navigationPage.PopAsync(animate);
            else
                await NavigationService().PopPage(modal || IsModal(_currentPage), animate);

            ((IPageController)_currentPage).SendDisappearing();
            // Appearing and disappearing are sent by hand in these methods; FreshMvvm's
            // PageModelCoreMethods does not send them itself.
            var revealed = withinStack ? navigationPage.CurrentPage : _currentPageModel.PreviousPageModel?.CurrentPage;
            if (revealed != null) ((IPageController)revealed).SendAppearing();
        }

        static bool IsModal(Page page)
        {
            while (page.Parent is Page parent) page = parent;
            return page.Navigation.ModalStack.Contains(page);
        }

        IFreshNavigationService NavigationService()
        {
            return (IFreshNavigationService)FreshTinyIoCContainer.Current.Resolve(typeof(IFreshNavigationService), _currentPageModel.CurrentNavigationServiceName);
        }

        // The navigation stack the page is on; a master-detail menu's stack is not one to push onto.
        static NavigationPage ParentNavigationPage(Page page)
        {
            var navigationPage = page.Parent as NavigationPage;
            return navigationPage?.Parent is MasterDetailPage masterDetail && masterDetail.Master == navigationPage ? null : navigationPage;
        }
    }
}
