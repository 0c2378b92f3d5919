// Stand-in for FreshMvvm's IPageModelCoreMethods: the navigation and dialog calls a page model makes.
using System.Threading.Tasks;

namespace FreshMvvm
{
    /// <summary>
    /// Declares only these members; FreshMvvm's interface also has DisplayAlert and other
    /// navigation calls.
    /// </summary>
    public interface IPageModelCoreMethods
    {
        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);

        Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel;

        Task PushPageModel<T>(object data, bool modal = false, bool animate = true, bool addToHistory = true) where T : FreshBasePageModel;

        Task PopPageModel(bool modal = false, bool animate = true);

        Task PopPageModel(object data, bool modal = false, bool animate = true);

        Task PopToRoot(bool animate);

        void SwitchOutRootNavigation(string navigationServiceName);
    }
}
