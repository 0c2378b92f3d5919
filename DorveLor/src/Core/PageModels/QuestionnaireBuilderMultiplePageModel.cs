/*
 * Lists the saved answer sets of one questionnaire group for the selected user's consultation and
 * lets the user add, edit or delete them. Init keeps the group id from a Tuple<Guid, bool> and
 * loads the group's name into PageTitle in the background. Each time the view appears, LoadItems
 * queries the matching answers and replaces Items with one row per answer, ordered by instance.
 * Tapping a row or running AddNewItemCommand leads to SelectItem. On the main thread, SelectItem
 * either opens the builder page model modally with the group id and an instance number, or deletes
 * an answer set and reloads the list.
 */
using FreshMvvm;
using Xamarin.Forms;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using Torretec.Interfaces;
using PCLStorage;
using DorveLor.Providers.Interfaces;
using Repository;
using Repository.Models;
using SQLite;
using CYVOVAN.Core.Models.Mobile;
using System.Collections.ObjectModel;
using IdentityModel.Client;

namespace DorveLor.Core.PageModels
{
    public class QuestionnaireBuilderMultiplePageModel : FreshMvvm.FreshBasePageModel
    {
        private readonly IShellMasterDetailContainer _shell;
        private readonly IRepoService<SQLiteAsyncConnection> _repo;
        public IWebApiComms _webApi;
        private readonly ICredentialService _cred;
        private readonly ISelectedUser _patientCreds;
        /// <summary>
        /// Set only in Init. The LoadItems query filters on it, and both builder pushes pass it on.
        /// </summary>
        private Guid questionnaireGroupId;
        private ISyncDataProvider<Torretec.Common.Sync.SyncAction> _sync;

        private ObservableCollection<ListItemDisplay> _items;
        private ListItemDisplay _selectedItem;
        private string _pageTitle;

        #region Constructors

        public QuestionnaireBuilderMultiplePageModel
        (IShellMasterDetailContainer shell, IRepoService<SQLiteAsyncConnection> repo, IWebApiComms webApi, ICredentialService cred, ISelectedUser patientCreds,
        ISyncDataProvider<Torretec.Common.Sync.SyncAction> sync)
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cred = cred;
            _patientCreds = patientCreds;
            _sync = sync;
        }

        #endregion Constructors

        public override void Init(object initData)
        {
            base.Init(initData);

            // Only this tuple shape is accepted and its bool is not read. Any other initData
            // leaves the group id at its default and the title unset.
            if (initData is Tuple<Guid, bool> guide)
            {
                questionnaireGroupId = guide.Item1;
                // The title query runs on a background task, so Init returns before PageTitle is
                // set. PageTitle raises its change notification when the name arrives.
                Task.Factory.StartNew(async () =>
                {
                    var template = _repo.Database.Table<QuestionnaireGroup>();
                    PageTitle = (await template.Where(d => d.Id == questionnaireGroupId).FirstOrDefaultAsync()).Name;
                });
            }
        }

        /// <summary>
        /// Runs on every appearance, so the list is queried again each time the page comes back
        /// into view, such as after the modal builder page closes.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, System.EventArgs e)
        {
            await LoadItems();
        }

        #region Properties

        public ObservableCollection<ListItemDisplay> Items
        {
            get { return _items; }
            set
            {
                // For collections this is a reference comparison, so each new collection from
                // LoadItems passes and raises both notifications.
                if (Equals(Items, value))
                    return;

                _items = value;
                RaisePropertyChanged(nameof(HasItems));
                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// If Items is null, the lifted comparison is false, so HasItems is false both before the
        /// first load and for an empty list.
        /// </summary>
        public bool HasItems => Items?.Count > 0;

        public ListItemDisplay SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                // A null value does nothing. A row's value starts SelectItem, then the field is
                // put back to null and announced, so the list loses its selection and the same row
                // can be tapped again.
                if (value != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            await Task.Delay(300);
                        }
                        await SelectItem(value);
                    });

                    _selectedItem = null;

                    RaisePropertyChanged(nameof(SelectedItem));
                }
            }
        }

        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
                    return;

                _pageTitle = value;
                RaisePropertyChanged("PageTitle");
            }
        }

        #endregion

        #region Methods

        private async Task LoadItems()
        {
            // Children are loaded with each answer because the row title comes from its child
            // answers.
            var answers = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(p => p.ConsultationId == _patientCreds.ConsultationId && p.QuestionnaireGroupId == questionnaireGroupId);

            var items = new List<ListItemDisplay>();

            foreach (var d in answers.OrderBy(d => d.Instance))
            {
                var answerGroup = d.QuestionnaireItemPropertyItemAnswers;

                var category = answerGroup.Where(q => q.QuestionnaireItemPropertyItemId == Guid.Parse("f3f8c074-8d8c-4d53-87b5-ec6f6d6bdb9d")).FirstOrDefault();
                // The date answer is picked by a fixed property-item id. FirstOrDefault yields
                // null when an answer set has none.
                var date = answerGroup.Where(q => q.QuestionnaireItemPropertyItemId == Guid.Parse("93ec4601-cca8-4b2e-b20e-9216682d83f8")).FirstOrDefault();

                // With no date answer, or a date answer with no value, the title is null. Format
                // example: 14 Mar 2024 - 15:05, on a 24-hour clock.
                items.Add(new ListItemDisplay { Id = d.Id, Title = date?.DateValue?.ToString("dd MMM yyyy - HH:mm"), Instance = d.Instance });
            }
            Items = new ObservableCollection<ListItemDisplay>(items);
        }

        /// <summary>
        /// The work is queued to the main thread because it can be called from the background task
        /// in SelectedItem and it shows UI. The returned task completes once the work is queued,
        /// not when it ends.
        /// </summary>
        private async Task SelectItem(ListItemDisplay item = null)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (item == null)
                {
                    // A new entry takes the number after the highest one in use, so an entry left
                    // after earlier deletions keeps its own number.
                    var instanceCount = Items?.Max(i => i.Instance) ?? 0;
                    // With instances 1, 2 and 4 listed, the new entry opens as instance 5. If
                    // Items is null, it opens as 1.
                    await CoreMethods.PushPageModel<QuestionnaireBuilderPageModel>(new Tuple<Guid, double?, bool>(questionnaireGroupId, instanceCount + 1, false), animate: true, modal: true);
                    return;
                }
                // The chosen button text comes back and is matched by the words Edit and Delete.
                // Cancel or dismissing the sheet matches neither case, so nothing happens.
                var action = await CoreMethods.DisplayActionSheet(item.Title, "Cancel", null, $"Edit {PageTitle}", $"Delete {PageTitle}");
                switch (action)
                {
                    case string s when s.Contains("Edit"):
                        // Edit reopens the builder on the tapped row's own instance number.
                        await CoreMethods.PushPageModel<QuestionnaireBuilderPageModel>(new Tuple<Guid, double?, bool>(questionnaireGroupId, item.Instance, false), animate: true, modal: true);
                        break;

                    case string s when s.Contains("Delete"):
                        // The answer set is read again by Id. If it no longer exists, nothing is
                        // deleted and the list is not reloaded.
                        var toDelete = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(d => d.Id == item.Id).FirstOrDefaultAsync();
                        if (toDelete != null)
                        {
                            var items = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(d => d.QuestionnaireGroupAnswerId == item.Id).ToListAsync();

                            // Child answers are deleted one at a time before their parent answer
                            // set.
                            foreach (var i in items)
                            {
                                await _repo.Delete(i, false, false);
                            }

                            await _repo.Delete(toDelete, true, false);

                            // Sync is started only after all deletes have been awaited. The list
                            // is then rebuilt from the database.
                            _repo.TriggerBackgroundSync();

                            await LoadItems();
                        }
                        break;
                }
            });
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of this property creates a new Command. It calls SelectItem with null, which
        /// takes the add-new path.
        /// </summary>
        public System.Windows.Input.ICommand AddNewItemCommand => new Command(async () => { await SelectItem(null); });

        #endregion
    }
}
