/*
 * Builds a list of test result summaries for the selected patient from locally stored
 * questionnaire answers. Init starts LoadData in the background, which also fills Banners.
 * LoadData reads the patient's first consultation and its answer sets for the test result form,
 * then loads that form and attaches any lookup groups it needs. It turns each answer set into one
 * row per question group, labelled by the chosen day, and publishes the rows through ItemsSource
 * so bound views are notified.
 */
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DorveLor.Core.PageModels
{
    public class TestResultsSummaryPageModel : FreshBasePageModel
    {
        private IRepoService<SQLiteAsyncConnection> _repo;
        private ICredentialService _creds;
        private IWebApiComms _webApi;
        private DorveLor.Providers.Interfaces.ISelectedUser _selectedUser;

        public TestResultsSummaryPageModel(IRepoService<SQLiteAsyncConnection> repo, ICredentialService creds, IWebApiComms webApi, DorveLor.Providers.Interfaces.ISelectedUser selectedUser)
        {
            // Set before any load so a view bound to Banners sees an empty collection rather than
            // null.
            _banners = new ObservableCollection<Providers.Banner>();

            _repo = repo;
            _creds = creds;
            _webApi = webApi;
            _selectedUser = selectedUser;
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Init returns without waiting for the load; Banners and ItemsSource are filled later
            // through their change-notifying setters.
            Task.Factory.StartNew(async () =>
            {
                await LoadData();
            });
        }

        public ObservableCollection<Providers.Banner> Banners
        {
            get => _banners;
            set
            {
                // Assigning the same collection again raises no PropertyChanged event.
                if (Equals(Banners, value)) return;
                _banners = value;
                RaisePropertyChanged(nameof(Banners));
            }
        }
        ObservableCollection<Providers.Banner> _banners;

        /// <summary>
        /// Builds and assigns ItemsSource; with no consultation for the patient, ItemsSource
        /// becomes an empty collection.
        /// </summary>
        private async Task LoadData()
        {
            await Task.Factory.StartNew(async () =>
            {
                this.Banners = new ObservableCollection<Providers.Banner>(await this._selectedUser.GetBanners(this._repo));
            });

            Guid testResultFormId = new Guid("606b68ee-f567-4144-b603-fd4d21b6031e");
            Guid testResultFormDayControlId = new Guid("36ba0a0e-ceab-436a-9f52-4b9fbc7f2214");
            // The first consultation for the selected patient is used; if none exists,
            // an empty result list is shown.
            Consultation consultation = (await _repo.Database.Table<Consultation>().Where(q => q.PatientId == _selectedUser.SelectedPersonId).FirstOrDefaultAsync());
            if (consultation == null)
            {
                ItemsSource = new ObservableCollection<TestResultSummary>();
                return;
            }

            // Only the Ids of this consultation's answer sets for the test result form are kept;
            // each Id yields one batch of rows below.
            var answers = (await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(q => q.ConsultationId == consultation.Id && q.QuestionnaireGroupId == testResultFormId).ToListAsync()).Select(o => o.Id).ToList();

            var results = new List<TestResultSummary>();

            // The form is read with its children, so its QuestionnaireItems and their property
            // items are present.
            var form = await _repo.Database.GetWithChildrenAsync<QuestionnaireGroup>(testResultFormId, true);
            // Only items with at least one property item bound to a lookup group take part; if
            // there are none, the attaching step is skipped.
            var questionnaireItems = form.QuestionnaireItems.Where(o => o.QuestionnaireItemPropertyItems.Any(i => i.QuestionnaireLookupGroupId.HasValue)).ToList();
            if (questionnaireItems.Count > 0)
            {
                List<Guid?> toLoad = new List<Guid?>();
                // Which lookups need loading
                var loadKeys = form.QuestionnaireItems.SelectMany(o => o.QuestionnaireItemPropertyItems.Where(z => z.QuestionnaireLookupGroupId.HasValue && z.QuestionnaireLookupGroup == null).Select(i => i.QuestionnaireLookupGroupId));
                toLoad.AddRange(loadKeys);
                // Distinct removes repeated keys so each lookup group is requested once.
                toLoad = toLoad.Distinct().ToList();

                // Matches on the group's QuestionnaireLookupGroupId, the same key the property
                // items carry.
                var loadedLookups = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireLookupGroup>(o => toLoad.Contains(o.QuestionnaireLookupGroupId), true);
                // Values are looked up by the group's local Id.
                foreach (var load in loadedLookups)
                    load.QuestionnaireLookupValues = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireLookupValue>(o => o.QuestionnaireLookupGroupId == load.Id, true);

                // Attach
                foreach (var questionnaireItem in questionnaireItems)
                {
                    // Only lookups still unattached are filled; one whose group is not found stays
                    // null.
                    foreach (var lookup in questionnaireItem.QuestionnaireItemPropertyItems.Where(o => o.QuestionnaireLookupGroupId.HasValue && o.QuestionnaireLookupGroup == null))
                    {
                        // Groups are stored under a local Id, with the server id in QuestionnaireLookupGroupId.
                        lookup.QuestionnaireLookupGroup = loadedLookups.FirstOrDefault(o => o.QuestionnaireLookupGroupId == lookup.QuestionnaireLookupGroupId);
                    }
                }

            }



            var groupsDates = await QuestionnaireGroupAnswer.GetBELVERELEnrollDate(_repo, _selectedUser.SelectedPatientId);

            foreach (var grp in answers)
            {
                // All answers of this set are read once and searched in memory for each field
                // below.
                var groupAnswers = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(x => x.QuestionnaireGroupAnswerId == grp).ToListAsync();
                // The answer to the day control holds the Guid of the chosen lookup value, or null
                // if unanswered.
                var groupDay = groupAnswers.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == testResultFormDayControlId)?.GuidValue;
                var q = form.QuestionnaireItems.FirstOrDefault(o => o.QuestionnaireItemPropertyItems.Any(i => i.Id == testResultFormDayControlId));
                // The day's display names come from the lookup group on the first property item of
                // the item that contains the day control.
                var inLookupValues = q.QuestionnaireItemPropertyItems.FirstOrDefault().QuestionnaireLookupGroup.QuestionnaireLookupValues.ToList();

                // Question items are grouped by GroupName, skipping "Test results"; each group
                // becomes one row, so an answer set with three such groups gives three rows.
                foreach (var q1 in form.QuestionnaireItems.Where(o => o.GroupName != "Test results").GroupBy(o => o.GroupName))
                {
                    var summary = new TestResultSummary()
                    {
                        ResultGroup = inLookupValues.FirstOrDefault(o => o.QuestionnaireLookupValueId == groupDay)?.Name ?? "",
                        Test = q1.Key
                    };

                    // The date is appended only when an enrollment date was found and the label
                    // contains "Day".
                    if (groupsDates.HasValue && summary.ResultGroup.Contains("Day"))
                    {
                        var dayText = summary.ResultGroup.Replace("Day", "").Trim();
                        // For "Day 7" the trimmed text is "7", so the enrollment date plus seven
                        // days is appended; if parsing fails, day stays 0 and the enrollment date
                        // itself is shown.
                        int.TryParse(dayText, out int day);
                        summary.ResultGroup = summary.ResultGroup + " - " + groupsDates.Value.AddDays(day).ToString("ddd dd MMM yyyy");
                    }

                    // Each field is located by a fragment of the item's name, and its answer is
                    // keyed by the first property item's Id.
                    var receivedId = q1.FirstOrDefault(o => o.Name.Contains("Received"))?.QuestionnaireItemPropertyItems?.FirstOrDefault()?.Id;
                    var testDateId = q1.FirstOrDefault(o => o.Name.Contains("Date test was performed"))?.QuestionnaireItemPropertyItems?.FirstOrDefault()?.Id;
                    var automatedValueId = q1.FirstOrDefault(o => o.Name.Contains("Automated result value"))?.QuestionnaireItemPropertyItems?.FirstOrDefault()?.Id;
                    // Exact match, unlike the other fields.
                    var resultValueId = q1.FirstOrDefault(o => o.Name == "Result value")?.QuestionnaireItemPropertyItems?.FirstOrDefault()?.Id;

                    // A missing answer or a null BitValue counts as no result.
                    summary.HasResult = groupAnswers.FirstOrDefault(p => p.QuestionnaireItemPropertyItemId == receivedId)?.BitValue == true;
                    summary.ResultDate = groupAnswers.FirstOrDefault(p => p.QuestionnaireItemPropertyItemId == testDateId)?.DateValue?.ToString("dd MMM yyyy");
                    // The automated value is preferred; the manual result value is used only when
                    // the automated one is missing or null.
                    summary.Value = groupAnswers.FirstOrDefault(p => p.QuestionnaireItemPropertyItemId == automatedValueId)?.FloatValue
                        ?? groupAnswers.FirstOrDefault(p => p.QuestionnaireItemPropertyItemId == resultValueId)?.FloatValue;

                    results.Add(summary);
                }
            }

            // Assigned once after every answer set is processed, so the view gets a single change
            // notification.
            ItemsSource = new ObservableCollection<TestResultSummary>(results);
        }

        public ObservableCollection<TestResultSummary> ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (Equals(ItemsSource, value)) return;
                _itemsSource = value;
                RaisePropertyChanged(nameof(ItemsSource));
            }
        }
        ObservableCollection<TestResultSummary> _itemsSource;

        /// <summary>
        /// One display row: day label with optional date, test group name, received flag, formatted
        /// test date and numeric value.
        /// </summary>
        public class TestResultSummary
        {
            public string ResultGroup { get; set; }
            public string Test { get; set; }
            public bool HasResult { get; set; }
            public string ResultDate { get; set; }
            public double? Value { get; set; }
        }
    }
}
