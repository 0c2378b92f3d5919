using FreshMvvm;
using DorveLor.Core.Exceptions;
using DorveLor.Core.Features;
using DorveLor.Core.Models;
using DorveLor.Core.PageModels.SingleConsultationWithDoctor;
using DorveLor.Core.PageModels.SingleConsultationWithDoctor.PreSchool;
using DorveLor.Core.PageModels.Triage;
using DorveLor.Core.PageModels.DataCollection;
using DorveLor.Core.Providers;
using DorveLor.PageModels.Questionnaire;
using DorveLor.PageModels.SmallGroupEducation;
using DorveLor.Resources;
using Torretec.Common.ModalDialogs;
using PCLStorage;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Repository.Certification;
using Repository.Questionnaire;
using Repository.Questionnaires;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using DorveLor.Core.PageModels.SmallGroupEducation;
using ConsultationTypes = Repository.Certification.ConsultationTypes;
using System.Collections.ObjectModel;
using Repository.Upload;
using FFImageLoading;
using FFImageLoading.Transformations;
using FileUpload = Repository.Upload.FileUpload;
using IFile = Repository.Upload.IFile;
using DorveLor.Core.PageModels.HelpCentre;
using IFolder = Repository.Upload.IFolder;

namespace DorveLor.Core.PageModels
{
   public partial class SpPatientHomePageModel : FreshBasePageModel
   {
      /// <summary>
      /// Has no body, so awaiting it completes at once and does nothing.
      /// </summary>
      public async Task CheckPeriodically()
      {
      }

      /// <summary>
      /// Replaces the whole Banners collection rather than clearing and refilling it, so the bound
      /// view sees one property change instead of one change per banner. The previous banners stay
      /// shown until GetBanners completes.
      /// </summary>
      public async Task UploadBanners()
      {
         var res = await _patientCreds.GetBanners(_repo);

         Banners = new ObservableCollection<Providers.Banner>( res );
      }

   }

}
