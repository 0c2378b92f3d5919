/*
 * Patient home-page actions: each patient-specific action first checks the user's profiles, asking
 * the user to pick one when there are several, then either shows the chosen patient's id as a QR
 * code or switches the shell's selected navigation item to a page found by identifier suffix.
 * Banners are loaded from the patient credentials service into a bound collection. PopulateCase
 * lists a patient's consultations, stores two sync actions for each and passes the whole list to
 * the sync service in one call. The static DownloadConsultation fetches one consultation overview
 * and writes it, its answers and its woundcare records to the local repository.
 */
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.Models;
using DorveLor.Core.Providers;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;
using ZXing.QrCode;
using DorveLor.Core.Helpers;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Repository.Models.ViewModels;
using SQLite;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    public partial class SpPatientHomePageModel : FreshBasePageModel
    {
        private async void ShowScreeningCode()
        {
            // With no profiles there is no patient to act for, so the user is told a profile is
            // required and nothing else happens.
            if (UserProfiles.Count == 0)
            {
                ShowProfileRequired();
                return;
            }
            // Stays null when the user backs out of the picker, which skips the rest of the
            // method.
            Guid? patientId = null;
            if (UserProfiles.Count > 1)
            {
                patientId = await RequestPatientId();
            }
            else
            {
                // A single profile is used directly without prompting.
                patientId = UserProfiles.First().Id;
            }
            if (patientId != null)
            {
                var zXingBarcode = new ZXingBarcodeImageView()
                {
                    BarcodeFormat = BarcodeFormat.QR_CODE,
                    BarcodeOptions = new QrCodeEncodingOptions()
                    {
                        Height = 300,
                        Width = 300
                    },
                    BarcodeValue = patientId.ToString(),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                zXingBarcode.WidthRequest = 300;
                zXingBarcode.HeightRequest = 300;
                // The popup is driven by these two bound properties; for example, a patient id
                // renders as its standard hyphenated Guid string.
                ShowQRCodePopup = true;
                QRCodeValue = patientId.ToString();
            }
        }

        private async void ShowDigitalCabinet()
        {
            if (UserProfiles.Count == 0)
            {
                ShowProfileRequired();
                return;
            }
            // Same profile gate as the screening code; the chosen id only decides whether to
            // navigate and is not passed to the target page.
            Guid? patientId = null;
            if (UserProfiles.Count > 1)
            {
                patientId = await RequestPatientId();
            }
            else
            {
                patientId = UserProfiles.First().Id;
            }
            if (patientId != null)
            {
                Loading = true;
                // Picks the first menu entry whose identifier ends with the section title and asks
                // the shell container to select it.
                var nav = (from o in ((ShellMasterDetailContainer)_shell).PageMetaData.ToList()
                           where o.Identifier.EndsWith("Digital Cabinet")
                           select o).FirstOrDefault();
                ((ShellMasterDetailContainer)_shell).SetSelectedNavItem(nav, true);
            }
        }

        private async void ShowConsultationHistory()
        {
            if (UserProfiles.Count == 0)
            {
                ShowProfileRequired();
                return;
            }
            // Mirrors the digital cabinet flow but targets the consultation history entry.
            Guid? patientId = null;
            if (UserProfiles.Count > 1)
            {
                patientId = await RequestPatientId();
            }
            else
            {
                patientId = UserProfiles.First().Id;
            }
            if (patientId != null)
            {
                Loading = true;
                var nav = (from o in ((ShellMasterDetailContainer)_shell).PageMetaData.ToList()
                           where o.Identifier.EndsWith("Consultation History")
                           select o).FirstOrDefault();
                ((ShellMasterDetailContainer)_shell).SetSelectedNavItem(nav, true);
            }
        }

        private async void ShowTestResults()
        {
            // Unlike the other actions, this pushes a page model with no profile check.
            await CoreMethods.PushPageModel<TestResultsSummaryPageModel>(true);
        }

        public void GoToPatientDetailsScreen()
        {
            Loading = true;
            // Navigation is marshalled onto the UI thread because it changes the shell's selected
            // item.
            Device.BeginInvokeOnMainThread(() =>
            {
                Loading = true;
                // The suffix follows the app's patient label, so a label of "Client" matches an
                // identifier ending in "Client Details".
                var nav = (from o in ((ShellMasterDetailContainer)_shell).PageMetaData.ToList()
                           where o.Identifier.EndsWith($"{App.PatientDisplayName} Details")
                           select o).FirstOrDefault();
                ((ShellMasterDetailContainer)_shell).SetSelectedNavItem(nav, true);
            });
        }

        async Task LoadBannersAsync()
        {
            var banners = await _patientCreds.GetBanners(_repo);
            // Replaces the bound collection as a whole rather than adding to it, so bindings see
            // one change.
            Banners = new ObservableCollection<Banner>(banners);
            banners = null;
        }

        /// <summary>
        /// The FullConsultation download: fetches one consultation with its answers and its
        /// woundcare (api/Consultation/Overview/v3/{id}) and stores them as downloaded records: the
        /// assessment, its wounds, and its progresses with their per-wound entries. Static because
        /// the sync visitor runs without a page.
        /// </summary>
        public static async Task DownloadConsultation(Guid consultationId)
        {
            // Services come from the IoC container because a static method has no access to the
            // page's injected fields.
            var comms = FreshIOC.Container.Resolve<IWebApiComms>();
            var repo = FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();

            var consultation = await comms.GetAsync<Consultation>("api/Consultation/Overview/v3/" + consultationId);
            // A response without data leaves local storage untouched.
            if (consultation.Data == null)
                return;

            // Each stored record is flagged ServerCreated before it is saved.
            consultation.Data.ServerCreated = true;
            await repo.InsertOrUpdate(consultation.Data);

            // A null answer list is treated as empty; each answer is saved together with its child
            // records.
            foreach (var answer in consultation.Data.QuestionnaireGroupAnswers ?? new List<QuestionnaireGroupAnswer>())
                await repo.InsertOrUpdateWithChildrenAsync(answer);

            var assessment = consultation.Data.WoundcareAssessment;
            // Without an assessment, only the consultation and its answers are stored.
            if (assessment == null)
                return;

            assessment.ServerCreated = true;
            await repo.InsertOrUpdate(assessment);
            foreach (var wound in assessment.WoundcareWoundDTOs ?? new List<WoundcareWound>())
            {
                wound.ServerCreated = true;
                await repo.InsertOrUpdate(wound);
            }
            // Progress rows are saved before their per-wound entries, keeping each parent ahead of
            // its children.
            foreach (var progress in assessment.WoundcareProgressDTOs ?? new List<WoundcareProgres>())
            {
                progress.ServerCreated = true;
                await repo.InsertOrUpdate(progress);
                foreach (var entry in progress.WoundcareWoundProgressDTOs ?? new List<WoundcareWoundProgres>())
                {
                    entry.ServerCreated = true;
                    await repo.InsertOrUpdate(entry);
                }
            }
        }

        /// <summary>
        /// The AllPatientConsultations download: queues a Consultation and a FullConsultation
        /// download for each consultation of the patient (api/patient/consultations/{id}).
        /// </summary>
        public async Task PopulateCase(Guid patientId)
        {
            var consultations = await _webApi.GetAsync<List<Consultation>>($"api/patient/consultations/{patientId}");
            // A null list means nothing is queued and no sync runs.
            if (consultations.Data == null)
                return;

            var syncActions = new List<SyncAction>();
            foreach (var consultation in consultations.Data)
            {
                // Both ids point at the consultation, so its two actions are grouped together.
                var consultationSync = new SyncAction(typeof(Consultation)) { GroupingId = consultation.Id, AffectedId = consultation.Id };
                await _repo.Insert(consultationSync);
                syncActions.Add(consultationSync);

                // The second action uses the FullConsultation custom kind; for example, three
                // consultations give six stored actions.
                var fullConsultationSync = new SyncAction(typeof(Consultation), Bootstrap.Constants.Constants.CustomSyncActions.FullConsultation) { GroupingId = consultation.Id, AffectedId = consultation.Id };
                await _repo.Insert(fullConsultationSync);
                syncActions.Add(fullConsultationSync);
            }

            // All queued actions are passed to the sync service in a single call after every
            // insert has finished.
            await _sync.SyncData(syncActions);
        }
    }
}
