// Stand-in for FreshMvvm's FreshMasterDetailNavigationContainer: a MasterDetailPage whose detail pages are page models' pages by title.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FreshTinyIoC;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshMasterDetailNavigationContainer : MasterDetailPage, IFreshNavigationService
    {
        public FreshMasterDetailNavigationContainer() : this(FreshNavigationContainer.DefaultNavigationServiceName)
        {
        }

        public FreshMasterDetailNavigationContainer(string navigationServiceName)
        {
            NavigationServiceName = navigationServiceName;
        }

        public string NavigationServiceName { get; }

        public Dictionary<string, Page> Pages { get; } = new Dictionary<string, Page>();

        // The page shown in the detail: the top of the detail's navigation stack.
        public Page CurrentPage => Detail is NavigationPage navigationPage ? navigationPage.CurrentPage : Detail;

        public void Init(string menuTitle, string menuIcon = null)
        {
            CreateMenuPage(menuTitle, menuIcon);
            FreshTinyIoCContainer.Current.Register(typeof(IFreshNavigationService), this, NavigationServiceName);
        }

        public virtual void AddPage<T>(string title, object data = null) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            ((FreshBasePageModel)page.BindingContext).CurrentNavigationServiceName = NavigationServiceName;
            var container = CreateContainerPage(page);
            Pages.Add(title, container);
            if (Pages.Count == 1) Detail = container;
        }

        protected virtual Page CreateContainerPage(Page page)
        {
            return new NavigationPage(page);
        }

        protected virtual void CreateMenuPage(string menuPageTitle, string menuIcon = null)
        {
            // The menu copies the titles present when CreateMenuPage runs, so pages added after
            // Init never appear in it; the library's menu is bound to a collection of page names
            // that AddPage keeps up to date.
            var list = new ListView { ItemsSource = Pages.Keys.ToList() };
            list.ItemSelected += (sender, args) =>
            {
                if (args.SelectedItem is string title && Pages.TryGetValue(title, out var page)) Detail = page;
                IsPresented = false;
            };
            Master = new ContentPage { Title = menuPageTitle ?? "Menu", Content = list };
            if (menuIcon != null) Master.IconImageSource = menuIcon;
        }

        Task IFreshNavigationService.PushPage(Page page, FreshBasePageModel model, bool modal, bool animate)
        {
            if (modal) return Navigation.PushModalAsync(page is NavigationPage ? page : CreateContainerPage(page), animate);
            return Detail is NavigationPage navigationPage ? navigationPage.PushAsync(page, animate) : Detail.Navigation.PushAsync(page, animate);
        }

        Task IFreshNavigationService.PopPage(bool modal, bool animate)
        {
            if (modal) return Navigation.PopModalAsync(animate);
            return Detail is NavigationPage navigationPage ? navigationPage.PopAsync(animate) : Detail.Navigation.PopAsync(animate);
        }

        Task IFreshNavigationService.PopToRoot(bool animate)
        {
            return Detail is NavigationPage navigationPage ? navigationPage.PopToRootAsync(animate) : Detail.Navigation.PopToRootAsync(animate);
        }
    }
}
