/*
 * Builds the home-screen tiles for questionnaire categories and the handlers the home menu uses to
 * navigate. A tile's command requires a patient profile, picks the patient (asking only when there
 * are several), reuses or creates a consultation for that patient and consultation type from the
 * local SQLite database, then broadcasts the selection through MessagingCenter. The other handlers
 * set Loading and either push a web view page model or select the shell menu entry whose
 * identifier ends with a given text. All of them rely on state shared across the partial class,
 * such as UserProfiles, _repo, _cred, _patientCreds and _shell.
 */
using FreshMvvm;
using DorveLor.Core.Navigation.Containers;
using System;
using System.Linq;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using Torretec.Common;
using Torretec.Interfaces;
using Repository;
using Xamarin.Forms;
using Newtonsoft.Json;
using CYVOVAN.Core.Models.Mobile;
using SQLite;
using Repository.Models;
using Repository.Models.ViewModels;
using Rg.Plugins.Popup.Extensions;
using FreshMvvm;
using Acr.UserDialogs;
using Xamarin.Essentials;
using DorveLor.Providers.Interfaces;
using Telerik.XamarinForms.Input;

namespace DorveLor.Core.PageModels
{
    public partial class HomePageModel : FreshBasePageModel
    {
        /// <summary>
        /// The tile's Group uses First, so a category whose MobileGroupHeader matches no entry in
        /// SeperateQuestionnaireCategoriesHomeGroups throws when the tile is built.
        /// </summary>
        HomeItem CreateQuestionnaireHomeItem(SeperateQuestionnaireCategories o)
        {
            HomeItem i = new HomeItem
            {
                Title = o.ButtonText,
                FAIcon = "\uf055",
                Group = SeperateQuestionnaireCategoriesHomeGroups.First(q => q.Name == o.MobileGroupHeader),
                BackgroundColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["AccentColor"],
                Command = new Command
                (
                    async () =>
                    {
                        #region PAtient Check
                        // With no profile the user is prompted and the command stops before
                        // Loading is set.
                        if (UserProfiles.Count == 0)
                        {

                            ShowProfileRequired();
                             return;
                        }

                        Guid? PatientId = null;
                        if (UserProfiles.Count > 1)
                            PatientId = await RequestPatientId();
                        else PatientId = UserProfiles.First().Id;
                        #endregion

                        // A null id from RequestPatientId ends the command here, still before
                        // Loading is set.
                        if (PatientId == null) return;

                        Loading = true;



                        // An existing consultation for the same patient and consultation type is
                        // reused, so repeated taps keep pointing at the first match.
                        var consult = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(q => q.ConsultationTypeId == o.ConsultationTypeId && q.PatientId == PatientId.Value).FirstOrDefaultAsync();
                        if (consult == null)
                        {
                            // A new consultation is only built here and handed on inside the
                            // message. PractitionerId is the user's id only when a Person row with
                            // that id has IsPractitioner set, otherwise null. WorkFlowId is 23
                            // when the category id maps to true in QuestionnaireCategories, and 0
                            // when it maps to false or is absent.
                            consult = new Consultation
                            {
                                Id = Guid.NewGuid(),
                                Datestamp = DateTime.Now,
                                ConsultationDate = DateTime.Now,
                                PatientId = PatientId.Value,
                                ConsultationTypeId = o.ConsultationTypeId,
                                PractitionerId = await _repo.Database.Table<Person>().Where(z => z.Id == _cred.UserId && z.IsPractitioner == true).CountAsync()
                                <= 0 ? (Guid?)null : (Guid?)_cred.UserId,
                                MobileAppProjectId = Constants.Config.ProjectId,
                                RequestedById = _cred.UserId,
                                WorkFlowId = (QuestionnaireCategories.ContainsKey(o.Cat.Id) && QuestionnaireCategories[o.Cat.Id]) ? 23: 0,
                            };
                        }
                        // AppId is set on both reused and new consultations; SelectedProjectId
                        // must have a value, or .Value throws.
                        consult.AppId = App.SelectedProjectId.Value;
                        _patientCreds.ConsultationId = consult.Id;
                        // The last argument is a fresh Guid on every tap when the group allows
                        // multiple entries, else null.
                        MessagingCenter.Instance.Send<string, SelectedConsultationModel>
                            ("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(PatientId.Value, consult.Id, null, consult, o.Cat.Id, o.Grp.Multiple == true ? Guid.NewGuid() : (Guid?)null));


                    }
                )
            };
            return i;
        }
        public class PatienSearchResult
        {
            public bool PatientExists { get; set; }
            public bool AllowedToViewPatient { get; set; }

        }
       
        private async void OpenEducationArticles()
        {

            Loading = true;
            // The tuple carries the URL, page title and two nulls; the page is pushed without
            // animation and kept in history.
            await CoreMethods.PushPageModel<WebViewPageModel>(new Tuple<string, string, string, Command>(ProjectSpecificSettings.EducationArticlesUrl, ProjectSpecificSettings.EducationArticlesTitle, null, null), animate: false, addToHistory: true);
        }
        /// <summary>
        /// A category qualifies when its group is not in CustomAddPatientGroups, its TypeId is 4
        /// and it has a non-empty mobile group header.
        /// </summary>
        private bool IsHomeGroupCategory(SeperateQuestionnaireCategories o)
        {
            return !CustomAddPatientGroups.Contains(o.Grp.Id) && o.Cat.TypeId == 4 && o.MobileGroupHeader != null && o.MobileGroupHeader != "";
        }

        /// <summary>
        /// Applies the same test as IsHomeGroupCategory.
        /// </summary>
        private bool IsHomeItemCategory(SeperateQuestionnaireCategories o)
        {
            return !CustomAddPatientGroups.Contains(o.Grp.Id) && o.Cat.TypeId == 4 && o.MobileGroupHeader != null && o.MobileGroupHeader != "";
        }

        private async void OpenTutorial()
        {
            Loading = true;
            // Selects the first shell menu entry whose identifier ends with "Tutorial"; the
            // handlers below differ only in the suffix they match.
            var selectedPage = (_shell as ShellMasterDetailContainer).PageMetaData.ToList().FirstOrDefault(o => o.Identifier.EndsWith("Tutorial"));
            (_shell as ShellMasterDetailContainer).SetSelectedNavItem(selectedPage, true);
        }

        private async void OpenPrivacyPolicy()
        {
            Loading = true;

            var selectedPage = (_shell as ShellMasterDetailContainer).PageMetaData.ToList().FirstOrDefault(o => o.Identifier.EndsWith("Privacy Policy"));
            (_shell as ShellMasterDetailContainer).SetSelectedNavItem(selectedPage, true);
        }

        private async void OpenPaymentMethods()
        {
            Loading = true;
            var selectedPage = (_shell as ShellMasterDetailContainer).PageMetaData.ToList().FirstOrDefault(o => o.Identifier.EndsWith("Payment Methods"));
            (_shell as ShellMasterDetailContainer).SetSelectedNavItem(selectedPage, true);

        }

        private async void OpenSettings()
        {
            Loading = true;
            var selectedPage = (_shell as ShellMasterDetailContainer).PageMetaData.ToList().FirstOrDefault(o => o.Identifier.EndsWith("Settings"));
            (_shell as ShellMasterDetailContainer).SetSelectedNavItem(selectedPage, true);

        }
    }

}
