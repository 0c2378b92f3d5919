using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DorveLor.Core.Pages;
using DorveLor.Core.Providers;

namespace DorveLor.Core.PageModels
{
    public partial class HomePageModel : FreshMvvm.FreshBasePageModel
    {

        private async Task LoadBanners()
        {
            List<Banner> banners = await _patientCreds.GetBanners(_repo);

            Banners = new ObservableCollection<Banner>(banners);
        }
        public async Task OnNavigate()
        {
            await LoadBanners();

            // Each call adds another handler, and each handler reloads the banners when they
            // change, without waiting for the load to finish.
            _patientCreds.OnBannersUpdated += (s, e) =>
            {
                _ = LoadBanners();
            };

            // Banners are loaded first, so the rest of the screen's data loads only after they
            // arrive.
            await InitLoad();

        }
    }
}
