/*
 * Holds the bindable state and startup wiring for the patient home page model. Each property
 * setter compares the new value with the current one and raises a change notification only when
 * they differ, so bound views refresh only on real changes. Init re-subscribes to sync progress
 * messages and banner updates, then starts the initial load in the background. Two helpers let the
 * user pick a patient from the profile list and turn a stored answer into display text through
 * lookup tables.
 */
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
        /// Rebuilt from UserProfiles on every read and null when there are no profiles; each
        /// display is first name, a space, then last name. ToDictionary throws if two profiles
        /// share an Id, while two profiles with the same full name stay as separate entries.
        /// </summary>
        public Dictionary<Guid, string> UserProfileOptions => UserProfiles != null ? UserProfiles
            .Select(o => new { Id = o.Id, Display = o.FirstName + " " + o.LastName }).OrderBy(o => o.Display)
            .ToDictionary(i => i.Id, i => i.Display) : null;

        public ObservableCollection<SortDescriptorBase> SortDescriptors
        {
            get => sortDescriptors;
            set
            {
                // This is a reference comparison, so assigning the same collection instance again
                // raises no notification.
                if (sortDescriptors == value) return;
                sortDescriptors = value;
                RaisePropertyChanged(nameof(SortDescriptors));
            }
        }

        public List<SeperateQuestionnaireCategories> SeperateQuestionnaireCategories
        {
            get => _seperateQuestionnaireCategories;
            set
            {
                // The static Equals falls back to reference equality for List, so a list changed
                // in place and then reassigned raises nothing. Assign a new list to make bindings
                // refresh. The same holds for the other list and dictionary properties below.
                if (Equals(SeperateQuestionnaireCategories, value)) return;
                _seperateQuestionnaireCategories = value;
                RaisePropertyChanged(nameof(SeperateQuestionnaireCategories));
            }
        }

        public List<SeperateQuestionnaireCategories> SeperatePatientCategories
        {
            get => _seperatePatientCategories;
            set
            {
                if (Equals(SeperatePatientCategories, value)) return;
                _seperatePatientCategories = value;
                RaisePropertyChanged(nameof(SeperatePatientCategories));
            }
        }

        public List<Guid?> SeperateGroupIds
        {
            get => _seperateGroupIds;
            set
            {
                if (Equals(SeperateGroupIds, value)) return;
                _seperateGroupIds = value;
                RaisePropertyChanged(nameof(SeperateGroupIds));
            }
        }

        public List<int> ActiveWorkflows
        {
            get => _activeWorkflows;
            set
            {
                if (Equals(ActiveWorkflows, value)) return;
                _activeWorkflows = value;
                RaisePropertyChanged(nameof(ActiveWorkflows));
            }
        }

        public List<Guid> SingleInstances
        {
            get => _singleInstances;
            set
            {
                if (Equals(SingleInstances, value)) return;
                _singleInstances = value;
                RaisePropertyChanged(nameof(SingleInstances));
            }
        }

        public Dictionary<Guid, bool> QuestionnaireCategories
        {
            get => _questionnaireCategories;
            set
            {
                if (Equals(QuestionnaireCategories, value)) return;
                _questionnaireCategories = value;
                RaisePropertyChanged(nameof(QuestionnaireCategories));
            }
        }

        public List<ConsultationType> ConsultationTypes
        {
            get => _consultationTypes;
            set
            {
                if (Equals(ConsultationTypes, value)) return;
                _consultationTypes = value;
                RaisePropertyChanged(nameof(ConsultationTypes));
            }
        }

        public List<MultiInstanceGroupWithIdentifier> MultiInstanceGroupWithIdentifier
        {
            get => _multiInstanceGroupWithIdentifier;
            set
            {
                if (Equals(this.MultiInstanceGroupWithIdentifier, value)) return;
                _multiInstanceGroupWithIdentifier = value;
                RaisePropertyChanged("MultiInstanceGroupWithIdentifier");
            }
        }

        public List<HomeItemGroup> SeperateQuestionnaireCategoriesHomeGroups
        {
            get => _seperateQuestionnaireCategoriesHomeGroups;
            set
            {
                if (Equals(SeperateQuestionnaireCategoriesHomeGroups, value)) return;
                _seperateQuestionnaireCategoriesHomeGroups = value;
                RaisePropertyChanged(nameof(SeperateQuestionnaireCategoriesHomeGroups));
            }
        }

        public List<Guid?> LookupGroupsToLoad
        {
            get => _lookupGroupsToLoad;
            set
            {
                if (Equals(LookupGroupsToLoad, value)) return;
                _lookupGroupsToLoad = value;
                RaisePropertyChanged(nameof(LookupGroupsToLoad));
            }
        }

        public List<Guid> SpAppReviewGroupIds
        {
            get => _spAppReviewGroupIds;
            set
            {
                if (Equals(SpAppReviewGroupIds, value)) return;
                _spAppReviewGroupIds = value;
                RaisePropertyChanged(nameof(SpAppReviewGroupIds));
            }
        }

        public List<Tuple<Guid, int>> SpAppReviewHoursPerGroup
        {
            get => _spAppReviewHoursPerGroup;
            set
            {
                if (Equals(SpAppReviewHoursPerGroup, value)) return;
                _spAppReviewHoursPerGroup = value;
                RaisePropertyChanged(nameof(SpAppReviewHoursPerGroup));
            }
        }

        public List<Guid> SpAppReviewItemIds
        {
            get => _spAppReviewItemIds;
            set
            {
                if (Equals(SpAppReviewItemIds, value)) return;
                _spAppReviewItemIds = value;
                RaisePropertyChanged(nameof(SpAppReviewItemIds));
            }
        }

        public List<Guid> SpAppReviewItemPropertyItemIds
        {
            get => _spAppReviewItemPropertyItemIds;
            set
            {
                if (Equals(SpAppReviewItemPropertyItemIds, value)) return;
                _spAppReviewItemPropertyItemIds = value;
                RaisePropertyChanged(nameof(SpAppReviewItemPropertyItemIds));
            }
        }

        public Dictionary<Guid, List<QuestionnaireDependant>> SeperateQuestionnaireCategoriesDependants
        {
            get => _seperateQuestionnaireCategoriesDependants;
            set
            {
                if (Equals(SeperateQuestionnaireCategoriesDependants, value)) return;
                _seperateQuestionnaireCategoriesDependants = value;
                RaisePropertyChanged(nameof(SeperateQuestionnaireCategoriesDependants));
            }
        }

        public Dictionary<Guid, List<QuestionnaireDependant>> SeperateQuestionnaireGroupDependants
        {
            get => _seperateQuestionnaireGroupDependants;
            set
            {
                if (Equals(SeperateQuestionnaireGroupDependants, value)) return;
                _seperateQuestionnaireGroupDependants = value;
                RaisePropertyChanged(nameof(SeperateQuestionnaireGroupDependants));
            }
        }


        public override void Init(object initData)
        {
            base.Init(initData);
            // Removing the "Trigger" subscription before adding it again keeps repeated Init calls
            // from stacking several progress handlers on the same message. The null source passed
            // below accepts the message from any sender.
            MessagingCenter.Unsubscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage, "Trigger");
            MessagingCenter.Subscribe<string, SyncActionProgress>(MessagingCenterMessages.SyncDataServiceMessage, "Trigger", (o, progress) =>
            {
                try
                {
                    // Skips zero totals, which would divide by zero, and counts past the total,
                    // which would give more than 100.
                    if (progress.TotalCount > 0 && progress.CurrentCount <= progress.TotalCount)
                    {
                        // The added 1 in the divisor keeps this value below 100. For example, 9 of
                        // 9 gives 9 / 10 * 100 = 90, and 50 of 99 gives 50.
                        var perc = ((double)progress.CurrentCount / ((double)progress.TotalCount + 1)) * 100;
                        // Progress only moves forward and is shown only after UploadDelayComplete
                        // is set. The raw value is checked against the last rounded one, so 45.4
                        // shows 45 and a later 45.6 then shows 46.
                        if (UploadDelayComplete && perc > UploadPerc)
                        {
                            // The bound progress properties are written on the main thread because
                            // the sync message can arrive on any thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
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
            // On each banner update, the banners are fetched off the UI thread, wrapped in a new
            // collection, and assigned on the main thread. The new instance makes the Banners
            // setter raise its notification.
            _patientCreds.OnBannersUpdated += (e, o) =>
            {
                Task.Factory.StartNew(async () => { var banners = new ObservableCollection<Banner>((await _patientCreds.GetBanners(_repo))); Device.BeginInvokeOnMainThread(() => Banners = banners); });
            };
            // The initial load is started without awaiting it, so Init returns before InitLoad
            // finishes. Code that runs right after Init cannot assume the home data is present
            // yet.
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

        /// <summary>
        /// Plain data shapes with no behavior of their own: one pairs a patient timestamp with
        /// consultations, the other pairs a patient Id with consultation Ids.
        /// </summary>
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
        /// Shows the profile display names and maps the chosen name back to its Id. If two profiles
        /// share a name, the first match is returned. A dismissed sheet gives null, but a text with
        /// no matching entry gives Guid.Empty rather than null, because FirstOrDefault returns a
        /// default pair.
        /// </summary>
        async Task<Guid?> RequestPatientId()
        {
            // UserProfileOptions is built again on each access, here and in the lookup below, and
            // the two builds contain the same entries.
            var action = await CoreMethods.DisplayActionSheet("Select Patient", null, null,
                UserProfileOptions.Values.ToArray()


            );
            if (action != null)
            {
                return UserProfileOptions.FirstOrDefault(o => o.Value == action).Key;
            }
            return null;
        }

        public ObservableCollection<HomeItem> HomeItems
        {
            get => _homeItems;
            set
            {
                if (Equals(HomeItems, value)) return;
                _homeItems = value;
                RaisePropertyChanged(nameof(HomeItems));
            }
        }

        public bool ShowQRCodePopup
        {
            get => _showQRCodePopup;
            set
            {
                if (_showQRCodePopup == value) return;
                _showQRCodePopup = value;
                RaisePropertyChanged(nameof(ShowQRCodePopup));
            }
        }

        public string QRCodeValue
        {
            get => _qrCodeValue;
            set
            {
                // Ordinal comparison means a change only in letter case still raises a
                // notification, and null set over null raises none.
                if (string.Equals(_qrCodeValue, value, StringComparison.Ordinal)) return;
                _qrCodeValue = value;
                RaisePropertyChanged(nameof(QRCodeValue));
            }
        }

        /// <summary>
        /// Returns null when there is no answer. Otherwise a non-empty StringValue is taken first,
        /// then a GuidValue that resolves through the lookup group replaces it.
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
            // The lookup applies only when the answer has a Guid, a lookup group Id is given, and
            // that group was loaded into multiInstanceLookups. Otherwise the string value, or
            // null, is kept.
            if (mainSettingQuestionnaireItemPropertyItemAnswer.GuidValue.HasValue && questionnaireLookupGroupId.HasValue && multiInstanceLookups.ContainsKey(questionnaireLookupGroupId.Value))
            {
                // If no value in the group has a matching Id, the result becomes null, even if a
                // string value was found earlier. For example, StringValue "abc" with a Guid that
                // is not in the group returns null.
                value = multiInstanceLookups[questionnaireLookupGroupId.Value]
                    .FirstOrDefault(o => o.QuestionnaireLookupValueId == mainSettingQuestionnaireItemPropertyItemAnswer.GuidValue)?.Name;
            }
            return value;
        }
    }
}
