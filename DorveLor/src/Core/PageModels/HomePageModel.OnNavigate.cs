using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DorveLor.Core.Pages;
using DorveLor.Core.Providers;

namespace DorveLor.Core.PageModels
{
    public partial class HomePageModel : FreshMvvm.FreshBasePageModel
    {
        private bool _bannersHandlerAdded;

        private async Task LoadBanners()
        {
            List<Banner> banners = await _patientCreds.GetBanners(_repo);

            Banners = new ObservableCollection<Banner>(banners);
        }
        public async Task OnNavigate()
        {
            await LoadBanners();

            // The first call adds a handler, and the handler reloads the banners when they
            // change, without waiting for the load to finish.
            if (!_bannersHandlerAdded)
            {
                _bannersHandlerAdded = true;
                _patientCreds.OnBannersUpdated += (s, e) =>
                {
                    _ = LoadBanners();
                };
            }

            // Banners are loaded first, so the rest of the screen's data loads only after they
            // arrive.
            await InitLoad();

        }
    }
}
