/*
 * Handles home-screen taps and builds the popup action list. The two tap handlers pick a patient
 * (asking only when there is more than one profile), reuse or build a Consultation for the tapped
 * category's consultation type, and broadcast it through MessagingCenter.
 * GetSeperateQuestionnaireHomeGroups turns the separate questionnaire categories into numbered
 * header groups and tappable items. PatientSubmitted gathers the batch types answered in the
 * current consultation and publishes them as action items through ActionSheetItems, which raises
 * change notifications.
 */
using CYVOVAN.Core.Models.Mobile;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Linq.Expressions;
using DorveLor.Bootstrap.Constants;
using Repository.Models.ViewModels;
using Torretec.Common;

namespace DorveLor.Core.PageModels
{
    public partial class HomePageModel : FreshMvvm.FreshBasePageModel
    {
        /// <summary>
        /// Starts a consultation for a category; a category whose group allows multiple answers
        /// sends a fresh answer-set id on every tap, otherwise null.
        /// </summary>
        private async void Icon2_Tapped(SeperateQuestionnaireCategories o)
        {
            // With no profile there is nobody to attach a consultation to, so the user is prompted
            // and the flow stops.
            if (UserProfiles.Count == 0)
            {
                ShowProfileRequired();
                return;
            }

            Guid? patientId = null;

            if (UserProfiles.Count > 1)
                patientId = await RequestPatientId();
            else
                patientId = UserProfiles.First().Id;

            // A missing id, such as when the selection yields nothing, ends the tap without
            // loading or sending anything.
            if (patientId.HasValue)
            {
                this.Loading = true;

                // Matching on both consultation type and patient means repeated taps for the same
                // pair reuse the first stored consultation instead of creating another.
                var consultation = await _repo.Database.Table<Consultation>().Where(q => q.ConsultationTypeId == o.ConsultationTypeId && q.PatientId == patientId.Value).FirstOrDefaultAsync();

                if (consultation == null)
                {
                    // The new consultation is only built in memory here; it is handed on in the
                    // message and is not written to the table in this method.
                    consultation = new Consultation
                    {
                        Id = Guid.NewGuid(),
                        Datestamp = DateTime.Now,
                        ConsultationDate = DateTime.Now,
                        PatientId = patientId.Value,
                        ConsultationTypeId = o.ConsultationTypeId,
                        PractitionerId = (await _repo.Database.Table<Person>().Where(z => z.Id == _cred.UserId && z.IsPractitioner == true).CountAsync()) > 0 ? _cred.UserId : (Guid?)null,
                        MobileAppProjectId = Constants.Config.ProjectId,
                        RequestedById = _cred.UserId,
                        WorkFlowId = this.QuestionnaireCategories.ContainsKey(o.Cat.Id) && this.QuestionnaireCategories[o.Cat.Id] ? (int)Constants.QuestionnaireWorkFlow.InDepthInformationCollection : (int)Constants.QuestionnaireWorkFlow.DoctorSearch, 
                    };
                }

                // Set on found and new consultations alike, and needs SelectedProjectId to have a
                // value, since .Value throws when it is null.
                consultation.AppId = App.SelectedProjectId.Value;

                _patientCreds.ConsultationId = consultation.Id;

                MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(patientId.Value, consultation.Id, null, consultation, o.Cat.Id, o.Grp.Multiple == true ? Guid.NewGuid() : (Guid?)null));
            }
        }

        /// <summary>
        /// Same flow as Icon2_Tapped, but the tap carries an existing group answer whose id is sent
        /// instead of a generated one.
        /// </summary>
        private async void Icon_Tapped((QuestionnaireGroupAnswer answer, SeperateQuestionnaireCategories cat) o)
        {
            if (UserProfiles.Count == 0)
            {
                ShowProfileRequired();
                return;
            }

            Guid? patientId = null;

            if (UserProfiles.Count > 1)
                patientId = await RequestPatientId();
            else
                patientId = UserProfiles.First().Id;

            if (patientId.HasValue)
            {
                this.Loading = true;

                var consultation = await _repo.Database.Table<Consultation>().Where(q => q.ConsultationTypeId == o.cat.ConsultationTypeId && q.PatientId == patientId.Value).FirstOrDefaultAsync();

                if (consultation == null)
                {
                    consultation = new Consultation
                    {
                        Id = Guid.NewGuid(),
                        Datestamp = DateTime.Now,
                        ConsultationDate = DateTime.Now,
                        PatientId = patientId.Value,
                        ConsultationTypeId = o.cat.ConsultationTypeId,
                        PractitionerId = (await _repo.Database.Table<Person>().Where(z => z.Id == _cred.UserId && z.IsPractitioner == true).CountAsync()) > 0 ? _cred.UserId : (Guid?)null,
                        MobileAppProjectId = Constants.Config.ProjectId,
                        RequestedById = _cred.UserId,
                        WorkFlowId = this.QuestionnaireCategories.ContainsKey(o.cat.Cat.Id) && this.QuestionnaireCategories[o.cat.Cat.Id] ? (int)Constants.QuestionnaireWorkFlow.InDepthInformationCollection : (int)Constants.QuestionnaireWorkFlow.DoctorSearch,

                    };
                }

                consultation.AppId = App.SelectedProjectId.Value;

                _patientCreds.ConsultationId = consultation.Id;

                // The answer id lets the receiver open that specific existing answer set.
                MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(patientId.Value, consultation.Id, null, consultation, o.cat.Cat.Id, o.answer.Id));
            }
        }

        /// <summary>
        /// Headers are numbered in first-seen order: headers A, B, A give groups A=1 and B=2.
        /// </summary>
        private List<HomeItemGroup> GetSeperateQuestionnaireHomeGroups(List<SeperateQuestionnaireCategories> seperateQuestionnaireCategories)
        {
            int currentGroupingSequence = 1;

            var seperateQuestionnaireCategoriesHomeGroups = seperateQuestionnaireCategories.Select(o => o.MobileGroupHeader).Distinct().Select(o =>
            {
                // The counter is captured by the lambda and advances once per distinct header as
                // ToList runs.
                int groupingSequence = currentGroupingSequence++;

                return new HomeItemGroup(groupingSequence, o);
            }).ToList();

            var seperateQuestionnaireCategoriesItemSource = seperateQuestionnaireCategories.Select(o =>
            {
                // First cannot fail here because every header came from this same category list.
                var item = new HomeItem { Title = o.ButtonText, FAIcon = "\uF055", Group = seperateQuestionnaireCategoriesHomeGroups.First(q => q.Name == o.MobileGroupHeader) };
                item.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["AccentColor"];

                item.Command = new Command(async () =>
                {
                    this.Loading = true;
                    // Non-linked questionnaires are sent with no patient, consultation or
                    // consultation object, only the category id and optional answer-set id.
                    MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedNonLinked", new SelectedConsultationModel(null, null, null, null, o.Cat.Id, o.Grp.Multiple == true ? Guid.NewGuid() : (Guid?)null));
                });

                return item;

            }).ToList();

            return seperateQuestionnaireCategoriesHomeGroups;
        }

        /// <summary>
        /// Builds one action per batch type that has non-deleted answers in the current
        /// consultation.
        /// </summary>
        async void PatientSubmitted(object arg1, Func<string> arg2, object arg3)
        {
            // Distinct keeps each batch type once even when it has many answers.
            var cbatchIds = (await _repo.Database.Table<ConsultationBatchTypeAnswer>().Where(o => o.ConsultationId == App.PatientCredentials.ConsultationId && !o.DeleteNote).ToListAsync()).Select(o=>o.ConsultationBatchTypeId).Distinct().ToList();
            
            // Batch types marked deleted are dropped even if answers still point at them.
            var batches = await (from cbt in _repo.Database.Table<ConsultationBatchType>()
                                         where cbatchIds.Contains(cbt.Id)
                                         && !cbt.DeleteNote
                                         select cbt).ToListAsync();

            var actionItems = batches.Select(batch => new ActionItem { Text = batch.Abbreviation, ImageSource = Constants.FaIcons.Syringe, 
                Command = new Command(async () => 
                {
                    // Tapping an action broadcasts only the chosen batch type's id.
                    MessagingCenter.Instance.Send<string, Guid>("ConsultationBatchTypeSelected", "SelectedBatchType", batch.Id);
                })
            }).ToList();

            this.ActionSheetItems = actionItems;
        }

        private List<Repository.Models.ViewModels.ActionItem> _ActionSheetItems;

        public List<Repository.Models.ViewModels.ActionItem> ActionSheetItems
        {
            get { return _ActionSheetItems; }
            set
            {
                // Lists compare by reference, so assigning the same list instance raises no
                // notification while a new list always does.
                if (!Equals(ActionSheetItems, value))
                {
                    _ActionSheetItems = value;
                    RaisePropertyChanged(nameof(ActionSheetItems));
                }
            }
        }
    }

}
