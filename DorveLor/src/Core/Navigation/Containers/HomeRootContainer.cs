using DorveLor.Core.PageModels;
using FreshMvvm;

namespace DorveLor.Core.Navigation.Containers
{
    /// <summary>
    /// A navigation stack with the home page at its root, for switching the root navigation to it.
    /// </summary>
    public class HomeRootContainer
    {
        /// <summary>
        /// Builds the stack and registers it under navigationServiceName, which it returns.
        /// </summary>
        public string Init(string navigationServiceName)
        {
            var homePage = FreshPageModelResolver.ResolvePageModel<HomePageModel>();
            new FreshNavigationContainer(homePage, navigationServiceName);
            return navigationServiceName;
        }
    }
}
