/*
 * Part of the patient home page model that fetches banners from _patientCreds, passing _repo, and
 * replaces Banners with a new observable collection holding the result.
 */
using FreshMvvm;
using DorveLor.Core.Models;
using DorveLor.Core.Providers;
using PCLStorage;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using FFImageLoading;
using FFImageLoading.Transformations;

namespace DorveLor.Core.PageModels
{
   public partial class SpPatientHomePageModel : FreshBasePageModel
   {
      /// <summary>
      /// Has no body, so awaiting it completes at once without side effects.
      /// </summary>
      public async Task CheckPeriodically()
      {
      }

      public async Task UploadBanners()
      {
         var res = await _patientCreds.GetBanners(_repo);

         Banners = new ObservableCollection<Providers.Banner>( res );
      }

   }

}
