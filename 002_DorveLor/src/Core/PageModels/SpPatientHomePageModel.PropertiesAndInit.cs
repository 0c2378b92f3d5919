using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using DorveLor.Core.Providers;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.MessagingCenterMessages;
using Torretec.Common.Models;
using Repository.Models.ViewModels;
using Acr.UserDialogs;
using Xamarin.Forms;
using Telerik.XamarinForms.Common.Data;

namespace DorveLor.Core.PageModels
{
    public partial class SpPatientHomePageModel : FreshBasePageModel
    {
        /// <summary>
        /// Keys are profile ids and values are "First Last" display names, sorted by name. This is
        /// rebuilt on every read and is null when UserProfiles is null.
        /// </summary>
        public Dictionary<Guid, string> UserProfileOptions => UserProfiles != null ? UserProfiles
            .Select(o => new { Id = o.Id, Display = o.FirstName + " " + o.LastName }).OrderBy(o => o.Display)
            .ToDictionary(i => i.Id, i => i.Display) : null;

        public ObservableCollection<SortDescriptorBase> SortDescriptors
        {
            get => sortDescriptors;
            set
            {
                // Reference check only. Changes inside the same collection are reported by the
                // collection itself, not by this property.
                if (sortDescriptors == value) return;
                sortDescriptors = value;
                RaisePropertyChanged(nameof(SortDescriptors));
            }
        }

        public List<SeperateQuestionnaireCategories> SeperateQuestionnaireCategories
        {
            get => joc;
            set
            {
                // Equals on lists compares references, so a new list with the same contents still
                // raises a change. Mutating the current list raises none.
                if (Equals(SeperateQuestionnaireCategories, value)) return;
                joc = value;
                RaisePropertyChanged(nameof(SeperateQuestionnaireCategories));
            }
        }

        public List<SeperateQuestionnaireCategories> SeperatePatientCategories
        {
            get => jod;
            set
            {
                if (Equals(SeperatePatientCategories, value)) return;
                jod = value;
                RaisePropertyChanged(nameof(SeperatePatientCategories));
            }
        }

        public List<Guid?> SeperateGroupIds
        {
            get => joe;
            set
            {
                if (Equals(SeperateGroupIds, value)) return;
                joe = value;
                RaisePropertyChanged(nameof(SeperateGroupIds));
            }
        }

        public List<int> ActiveWorkflows
        {
            get => jof;
            set
            {
                if (Equals(ActiveWorkflows, value)) return;
                jof = value;
                RaisePropertyChanged(nameof(ActiveWorkflows));
            }
        }

        public List<Guid> SingleInstances
        {
            get => jog;
            set
            {
                if (Equals(SingleInstances, value)) return;
                jog = value;
                RaisePropertyChanged(nameof(SingleInstances));
            }
        }

        public Dictionary<Guid, bool> QuestionnaireCategories
        {
            get => joh;
            set
            {
                if (Equals(QuestionnaireCategories, value)) return;
                joh = value;
                RaisePropertyChanged(nameof(QuestionnaireCategories));
            }
        }

        public List<ConsultationType> ConsultationTypes
        {
            get => joi;
            set
            {
                if (Equals(ConsultationTypes, value)) return;
                joi = value;
                RaisePropertyChanged(nameof(ConsultationTypes));
            }
        }

        public List<MultiInstanceGroupWithIdentifier> MultiInstanceGroupWithIdentifier
        {
            get => joj;
            set
            {
                if (Equals(this.MultiInstanceGroupWithIdentifier, value)) return;
                joj = value;
                RaisePropertyChanged("MultiInstanceGroupWithIdentifier");
            }
        }

        public List<HomeItemGroup> SeperateQuestionnaireCategoriesHomeGroups
        {
            get => jok;
            set
            {
                if (Equals(SeperateQuestionnaireCategoriesHomeGroups, value)) return;
                jok = value;
                RaisePropertyChanged(nameof(SeperateQuestionnaireCategoriesHomeGroups));
            }
        }

        public List<Guid?> LookupGroupsToLoad
        {
            get => jol;
            set
            {
                if (Equals(LookupGroupsToLoad, value)) return;
                jol = value;
                RaisePropertyChanged(nameof(LookupGroupsToLoad));
            }
        }

        public List<Guid> SpAppReviewGroupIds
        {
            get => jom;
            set
            {
                if (Equals(SpAppReviewGroupIds, value)) return;
                jom = value;
                RaisePropertyChanged(nameof(SpAppReviewGroupIds));
            }
        }

        public List<Tuple<Guid, int>> SpAppReviewHoursPerGroup
        {
            get => jon;
            set
            {
                if (Equals(SpAppReviewHoursPerGroup, value)) return;
                jon = value;
                RaisePropertyChanged(nameof(SpAppReviewHoursPerGroup));
            }
        }

        public List<Guid> SpAppReviewItemIds
        {
            get => joo;
            set
            {
                if (Equals(SpAppReviewItemIds, value)) return;
                joo = value;
                RaisePropertyChanged(nameof(SpAppReviewItemIds));
            }
        }

        public List<Guid> SpAppReviewItemPropertyItemIds
        {
            get => jop;
            set
            {
                if (Equals(SpAppReviewItemPropertyItemIds, value)) return;
                jop = value;
                RaisePropertyChanged(nameof(SpAppReviewItemPropertyItemIds));
            }
        }

        public Dictionary<Guid, List<QuestionnaireDependant>> SeperateQuestionnaireCategoriesDependants
        {
            get => joq;
            set
            {
                if (Equals(SeperateQuestionnaireCategoriesDependants, value)) return;
                joq = value;
                RaisePropertyChanged(nameof(SeperateQuestionnaireCategoriesDependants));
            }
        }

        public Dictionary<Guid, List<QuestionnaireDependant>> SeperateQuestionnaireGroupDependants
        {
            get => jor;
            set
            {
                if (Equals(SeperateQuestionnaireGroupDependants, value)) return;
                jor = value;
                RaisePropertyChanged(nameof(SeperateQuestionnaireGroupDependants));
            }
        }


        public override void Init(object initData)
        {
            base.Init(initData);
            // Unsubscribing first keeps a repeated Init from stacking handlers on the same message
            // and sender, which would update the progress twice per message.
            MessagingCenter.Unsubscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage, "Trigger");
            MessagingCenter.Subscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage, "Trigger", (o, progress) =>
            {
                try
                {
                    // A zero TotalCount would divide by nothing useful, and CurrentCount above
                    // TotalCount would give a figure past the end, so both are ignored.
                    if (progress.TotalCount > 0 && progress.CurrentCount <= progress.TotalCount)
                    {
                        // Dividing by TotalCount + 1 keeps the figure below 100 until the sync
                        // finishes, so the bar never reads complete early. Example: 9 of 9 gives 9
                        // / 10 * 100 = 90%, and 0 of 4 gives 0%.
                        var perc = ((double)progress.CurrentCount / ((double)progress.TotalCount + 1)) * 100;
                        // The percentage only moves forward. A smaller value, such as a later
                        // action restarting its count, is dropped. Nothing is shown until
                        // UploadDelayComplete is set.
                        if (UploadDelayComplete && perc > UploadPerc)
                        {
                            // Sync messages can arrive off the UI thread, and the bound properties
                            // must change on the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The comparison above uses the unrounded value, while UploadPerc
                                // stores it rounded. A value that rounds up can therefore be
                                // passed by the next smaller increase.
                                UploadPerc = (int)Math.Round(perc, 0);
                                UploadProgress = $"{UploadPerc}% complete";
                            });
                        }
                    }
                }
                catch
                {
                }

            }, null);
            // This handler is added on every Init and never removed, so each call adds one more
            // banner refresh per update.
            _patientCreds.OnBannersUpdated += (e, o) =>
            {
                // The whole collection is replaced rather than edited in place, so the setter
                // raises a single change for the binding.
                Task.Factory.StartNew(async () => { var banners = new ObservableCollection<Banner>((await _patientCreds.GetBanners(_repo))); Device.BeginInvokeOnMainThread(() => Banners = banners); });
            };
            // Loading runs in the background so Init returns without waiting. A failure inside
            // InitLoad is not observed here.
            Task.Factory.StartNew(async () =>
            {
                await InitLoad();
            });
        }

        public ObservableCollection<Banner> Banners
        {
            get => _banners;
            set
            {
                if (Equals(Banners, value)) return;
                _banners = value;
                RaisePropertyChanged(nameof(Banners));
            }
        }

        public class JsonPatientLastModified
        {
            public DateTime? PatientData { get; set; }

            public List<Consultation> Consultations { get; set; }
        }

        public class JsonScheduledConsultations
        {
            public Guid PatientId { get; set; }

            public List<Guid> ConsultationIds { get; set; }
        }

        void ShowProfileRequired()
        {
            UserDialogs.Instance.Alert(
                "You are required to complete your profile first",
                "Profile Required"
            );
        }
        /// <summary>
        /// Shows the profile names and maps the chosen name back to its id. A cancelled sheet gives
        /// a null result, which returns null.
        /// </summary>
        async Task<Guid?> RequestPatientId()
        {
            var action = await CoreMethods.DisplayActionSheet("Select Patient", null, null,
                UserProfileOptions.Values.ToArray()


            );
            if (action != null)
            {
                // Matching is by display name, so two profiles with the same full name resolve to
                // whichever is found first. A name with no match yields Guid.Empty, not null.
                return UserProfileOptions.FirstOrDefault(o => o.Value == action).Key;
            }
            return null;
        }

        public ObservableCollection<HomeItem> HomeItems
        {
            get => jot;
            set
            {
                if (Equals(HomeItems, value)) return;
                jot = value;
                RaisePropertyChanged(nameof(HomeItems));
            }
        }

        public bool ShowQRCodePopup
        {
            get => jou;
            set
            {
                if (jou == value) return;
                jou = value;
                RaisePropertyChanged(nameof(ShowQRCodePopup));
            }
        }

        public string QRCodeValue
        {
            get => jov;
            set
            {
                // Ordinal comparison, so values differing only by case or culture still count as a
                // change.
                if (string.Equals(jov, value, StringComparison.Ordinal)) return;
                jov = value;
                RaisePropertyChanged(nameof(QRCodeValue));
            }
        }

        /// <summary>
        /// Returns null when there is no answer. A non-empty StringValue is the default result.
        /// </summary>
        private string ExtractAnswerValue(QuestionnaireItemPropertyItemAnswer mainSettingQuestionnaireItemPropertyItemAnswer, Dictionary<Guid, List<QuestionnaireLookupValue>> multiInstanceLookups, Guid? questionnaireLookupGroupId, Dictionary<Guid, string> multiInstanceIdentifiers, Guid answerGroupId)
        {
            string value = null;
            if (mainSettingQuestionnaireItemPropertyItemAnswer == null)
            {
                return value;
            }
            if (!string.IsNullOrEmpty(mainSettingQuestionnaireItemPropertyItemAnswer.StringValue))
            {
                value = mainSettingQuestionnaireItemPropertyItemAnswer.StringValue;
            }
            // A lookup answer takes precedence over StringValue. An id not found in the group
            // gives null, even if a string was set. multiInstanceLookups must not be null when
            // both ids are present.
            if (mainSettingQuestionnaireItemPropertyItemAnswer.GuidValue.HasValue && questionnaireLookupGroupId.HasValue && multiInstanceLookups.ContainsKey(questionnaireLookupGroupId.Value))
            {
                value = multiInstanceLookups[questionnaireLookupGroupId.Value]
                    .FirstOrDefault(o => o.QuestionnaireLookupValueId == mainSettingQuestionnaireItemPropertyItemAnswer.GuidValue)?.Name;
            }
            return value;
        }
    }
}
