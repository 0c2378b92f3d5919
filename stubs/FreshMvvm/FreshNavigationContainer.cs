// Stand-in for FreshMvvm's FreshNavigationContainer: a NavigationPage registered in the container under its name.
using System.Threading.Tasks;
using FreshTinyIoC;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage, IFreshNavigationService
    {
        internal const string DefaultNavigationServiceName = "DefaultNavigationService";

        public FreshNavigationContainer(Page page) : this(page, DefaultNavigationServiceName)
        {
        }

        public FreshNavigationContainer(Page page, string navigationPageName) : base(page)
        {
            NavigationServiceName = navigationPageName;
            if (page.BindingContext is FreshBasePageModel pageModel) pageModel.CurrentNavigationServiceName = navigationPageName;
            FreshTinyIoCContainer.Current.Register(typeof(IFreshNavigationService), this, navigationPageName);
        }

        public string NavigationServiceName { get; }

        Task IFreshNavigationService.PushPage(Page page, FreshBasePageModel model, bool modal, bool animate)
        {
            // A modal push wraps any page that is not a NavigationPage, TabbedPage and
            // MasterDetailPage included; FreshMvvm leaves those two unwrapped.
            return modal ? Navigation.PushModalAsync(page is NavigationPage ? page : new NavigationPage(page), animate) : PushAsync(page, animate);
        }

        Task IFreshNavigationService.PopPage(bool modal, bool animate)
        {
            return modal ? Navigation.PopModalAsync(animate) : PopAsync(animate);
        }

        Task IFreshNavigationService.PopToRoot(bool animate)
        {
            return PopToRootAsync(animate);
        }
    }
}
