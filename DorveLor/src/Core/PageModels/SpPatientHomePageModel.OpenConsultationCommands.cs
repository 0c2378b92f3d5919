/*
 * These handlers turn a choice on the patient home screen into a "PatientSelectedMessage" sent
 * through MessagingCenter with a SelectedConsultationModel for a subscriber to act on. The first
 * two resolve the patient the same way: with no profiles, a prompt is shown and the command stops;
 * with several, the user picks through RequestPatientId; with one, that profile is used. The first
 * builds a new Consultation and records its id in _patientCreds before sending, while the others
 * pass ids of existing consultations or questionnaire answers. The handlers that open a
 * consultation set Loading just before sending.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using FreshMvvm;
using Torretec.Interfaces;
using Repository;
using Plugin.Geolocator;
using CYVOVAN.Core.Models.Mobile;
using Acr.UserDialogs;
using PCLStorage;
using Repository.Models.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using Telerik.XamarinForms.ConversationalUI;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using SkiaSharp;

namespace DorveLor.Core.PageModels
{
    public partial class SpPatientHomePageModel : FreshBasePageModel
    {
        /// <summary>
        /// The consultation type open consultation command.
        /// </summary>
        /// <param name="o">O.</param>
        public async void ConsultationTypeOpenConsultationCommand(CYVOVAN.Core.Models.Mobile.ConsultationType o)
        {
            var cur = HomeItems.Where(z => z.Group?.Name == o.GroupLabel).FirstOrDefault();

            if (UserProfiles.Count == 0)
            {
                ShowProfileRequired();
                return;
            }

            Guid? id = null;

            if (UserProfiles.Count > 1)
            {
                var res = await RequestPatientId();
                id = res;
            }
            else
            {
                id = UserProfiles.First().Id;
            }

            // A null id from RequestPatientId ends the command before Loading is set or any
            // message goes out.
            if (!id.HasValue)
                return;

            Loading = true;

            // PractitionerId is the current user only when a Person row with that id and
            // IsPractitioner true exists; otherwise it is null. WorkFlowId is 23 only when
            // QuestionnaireCategories has an entry for this type whose value is true, and 0
            // otherwise. SelectedProjectId must have a value, or .Value throws.
            Consultation newconsult = new Consultation()
            {
                Id = Guid.NewGuid(),
                Datestamp = DateTime.Now,
                ConsultationDate = DateTime.Now,
                PatientId = id.Value,
                ConsultationTypeId = o.Id,
                PractitionerId = await _repo.Database.Table<Person>()
                    .Where(z => z.Id == _cred.UserId && z.IsPractitioner == true)
                    .CountAsync() > 0 ? _cred.UserId : (Guid?)null,
                MobileAppProjectId = Constants.Config.ProjectId,
                RequestedById = _cred.UserId,
                WorkFlowId = (QuestionnaireCategories.ContainsKey(o.Id) && QuestionnaireCategories[o.Id] ? 23 : 0),
                AppId = App.SelectedProjectId.Value
            };

            // The new id is stored in the shared credentials before the message is sent, so it is
            // already in place when the message is handled.
            _patientCreds.ConsultationId = newconsult.Id;

            // The unsaved Consultation object travels inside the model; nothing here writes it to
            // the repository.
            MessagingCenter.Instance.Send<string, SelectedConsultationModel>
               ("PatientSelectedMessage",
                "SelectedConsultation",
                new SelectedConsultationModel(id.Value, newconsult.Id, null, newconsult));
        }

        /// <summary>
        /// The questionnaire open consultation command.
        /// </summary>
        /// <param name="o">O.</param>
        /// <param name="cat">Cat.</param>
        public async void QuestionnaireOpenConsultationCommand(QuestionnaireGroupAnswer o, SeperateQuestionnaireCategories cat)
        {
            Guid? id = null;

            if (UserProfiles.Count == 0)
            {
                ShowProfileRequired();
                return;
            }

            if (UserProfiles.Count > 1)
            {
                var res = await RequestPatientId();
                id = res;
            }
            else
            {
                id = UserProfiles.First().Id;
            }

            if (!id.HasValue)
                return;

            // "SelectedNonLinked" carries no consultation id, only the patient, the category id
            // from cat.Cat and the answer's id. Loading is not set on this path.
            MessagingCenter.Instance.Send<string, SelectedConsultationModel>
                    ("PatientSelectedMessage",
                     "SelectedNonLinked",
                     new SelectedConsultationModel(id, null, null, null, cat.Cat.Id, o.Id));
        }

        /// <summary>
        /// The patient linked page open consultation command.
        /// </summary>
        /// <param name="o">O.</param>
        public async void PatientLinkedPageOpenConsultationCommand(Consultation o)
        {
            // The null-conditional chain yields null when any link is missing or the type has no
            // AppConsultationTypes, so only an explicit false turns the warning off.
            var showWarning = o?.ConsultationType?.AppConsultationTypes?.FirstOrDefault()?.DisplaySameDayConsultationWarning;

            // Only calendar dates are compared, so the time of day is ignored. For example, a
            // consultation dated yesterday whose flag is null brings up the confirmation.
            if (showWarning != false && o.ConsultationDate.Date != DateTime.Now.Date)
            {
                var response =
                  await
                    Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Consultation date does not match today's date. Are you sure this is the correct consultation?",
                                                                         string.Format("Consultation for {0:dd/MM/yyyy}", o.ConsultationDate),
                                                                         "Open",
                                                                          "Cancel");

                // Choosing Cancel sends nothing and leaves Loading as it was.
                if (response == true)
                {
                    Loading = true;

                    MessagingCenter.Instance.Send<string, SelectedConsultationModel>
                    ("PatientSelectedMessage",
                     "SelectedConsultation",
                     new SelectedConsultationModel(o.PatientId, o.Id));
                }
            }
            else
            {
                Loading = true;

                MessagingCenter.Instance.Send<string, SelectedConsultationModel>
                    ("PatientSelectedMessage",
                     "SelectedConsultation",
                     new SelectedConsultationModel(o.PatientId, o.Id));
            }
        }

        /// <summary>
        /// The patient linked page open consultation command.
        /// </summary>
        /// <param name="o">O.</param>
        public void PatientLinkedPrependedWorkflowCommand(Consultation o)
        {
            Loading = true;

            // Sends the same message as opening a linked consultation, with PrependWorkflow set to
            // WorkFlows value 22 and no date check.
            MessagingCenter.Instance.Send<string, SelectedConsultationModel>
            ("PatientSelectedMessage",
             "SelectedConsultation",
             new SelectedConsultationModel(o.PatientId, o.Id)
             {
                 PrependWorkflow = (WorkFlows)22
             });
        }
    }
}
