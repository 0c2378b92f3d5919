// Stand-in for FreshMvvm's IFreshNavigationService: a navigation container registered in the container under its name.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    internal interface IFreshNavigationService
    {
        string NavigationServiceName { get; }

        Task PushPage(Page page, FreshBasePageModel model, bool modal, bool animate);

        Task PopPage(bool modal, bool animate);

        Task PopToRoot(bool animate);
    }
}
