/*
 * Shows the outcome of the selected user's consultation once it reaches workflow 8 or 9: a title,
 * a sentence saying whether it was completed or cancelled, the consultation's documents, and a
 * summary of answered questionnaire items. ViewIsAppearing loads the consultation by
 * _selectedUser.ConsultationId and calls CheckFullyDownloaded. That method fills the title, text,
 * documents and summary only when no unprocessed sync actions remain for the consultation, or when
 * the device is offline. While sync actions are pending, a "GroupingId" message subscription
 * reruns the check until it succeeds, and IsFetchingData stays true until then. The commands
 * navigate back, home, to the digital cabinet or to the consultation thread, and open stored
 * document files.
 */
using FreshMvvm;
using DorveLor.Core.Controls.Models;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Providers.Interfaces;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.MessagingCenterMessages;
using Torretec.Interfaces;
using Repository.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using SQLite;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Xamarin.Forms.Internals;
using System.Windows.Input;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using System.IO;

namespace DorveLor.Core.PageModels
{
    public partial class ProfileConsultationDetailPageModel : FreshBasePageModel
    {
        private IShellMasterDetailContainer _shell;
        private IRepoService<SQLiteAsyncConnection> _repo;
        private IWebApiComms _webApi;
        private ICyvovanRepo _cyvovanRepo;
        private IAudioService _audio;
        private IFileProvider _fileProvider;
        private ISelectedUser _selectedUser;
        private ISyncDataProvider<Torretec.Common.Sync.SyncAction> _sync;
        private ICredentialService _cred;

        /// <summary>
        /// DebuggerBrowsable(Never) hides this backing field from the debugger's variable windows,
        /// so only the Text property shows there. The same attribute is used on the other backing
        /// fields.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string text;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string documentText;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool showDocuments;
        
        /// <summary>
        /// The consultation with its children, loaded by CheckFullyDownloaded. The title, text,
        /// thread navigation and payment query all read it.
        /// </summary>
        private Consultation _viewItem;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string title;
        
        private PeachPayment _peachPayment;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<DigitalCabinetGenericListItem> documents;

        private bool _hasPrescription;

        private bool _hasSickLetter;

        private bool _hasReferral;
        
        /// <summary>
        /// Cabinet entries that the three Open*Command properties search for a document of a given
        /// category.
        /// </summary>
        private ObservableCollection<DigitalCabinet> digitalCabinet;

        private bool _canRetry;

        /// <summary>
        /// Starts as an empty collection so a binding sees a list before the summary is built.
        /// CheckFullyDownloaded replaces it with a new collection instead of adding to it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<DigitalCabinetGenericListItem> summary = new ObservableCollection<DigitalCabinetGenericListItem>();

        /// <summary>
        /// Sort settings for the Telerik list view, which order items by Group.SortOrder ascending.
        /// </summary>
        private ObservableCollection<SortDescriptorBase> sortDescriptors = new ObservableCollection<SortDescriptorBase>(new List<SortDescriptorBase>
        {
            new PropertySortDescriptor { PropertyName = "Group.SortOrder", SortOrder = Telerik.XamarinForms.Common.SortOrder.Ascending },
            new PropertySortDescriptor { PropertyName = "Group.SortOrder", SortOrder = Telerik.XamarinForms.Common.SortOrder.Ascending }
        });

        /// <summary>
        /// Copy of the consultation's workflow id. ViewIsAppearing sets it only for 8 or 9.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int workFlowId;

        /// <summary>
        /// Only stores the injected services. Data loading starts later, in ViewIsAppearing, not
        /// here and not in Init.
        /// </summary>
        public ProfileConsultationDetailPageModel(IShellMasterDetailContainer shell, IRepoService<SQLiteAsyncConnection> repo, IWebApiComms webApi, 
            ICyvovanRepo cyvovanRepo, IAudioService audio, IFileProvider fileProvider, ISyncDataProvider<Torretec.Common.Sync.SyncAction> sync, ISelectedUser selectedUser, ICredentialService cred)
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cyvovanRepo = cyvovanRepo;
            _audio = audio;
            _fileProvider = fileProvider;
            _sync = sync;
            _selectedUser = selectedUser;
            _cred = cred;
        }

        public string Text
        {
            get => text;
            set
            {
                // Ordinal comparison means only an exact character match skips the change.
                // Otherwise the new value is stored and one PropertyChanged is raised. The other
                // setters use the same guard so bindings are not notified of unchanged values.
                if (string.Equals(text, value, StringComparison.Ordinal))
                    return;

                text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        public string DocumentText
        {
            get => documentText;
            set
            {
                if (string.Equals(documentText, value, StringComparison.Ordinal))
                    return;

                documentText = value;
                RaisePropertyChanged(nameof(DocumentText));
            }
        }

        public bool ShowDocuments
        {
            get => showDocuments;
            set
            {
                if (showDocuments == value) return;
                showDocuments = value;
                RaisePropertyChanged(nameof(ShowDocuments));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public Consultation ViewItem
        {
            get => _viewItem;
            set
            {
                if (Equals(_viewItem, value)) return;
                _viewItem = value;
                // The parameterless RaisePropertyChanged takes the caller's member name, which
                // here is ViewItem.
                base.RaisePropertyChanged();
            }
        }

        public ObservableCollection<DigitalCabinetGenericListItem> Documents
        {
            get => documents;
            set
            {
                if (Equals(Documents, value)) return;
                documents = value;

                RaisePropertyChanged(nameof(Documents));
            }
        }

        public PeachPayment PeachPayment
        {
            get => _peachPayment;
            set
            {
                if (Equals(_peachPayment, value)) return;
                _peachPayment = value;
                base.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Constant, so any binding that reads it gets true.
        /// </summary>
        public bool PaymentsEnabled => true;

        public bool HasPrescription
        {
            get
            {
                return _hasPrescription;
            }
            set
            {
                if (_hasPrescription == value) return;
                _hasPrescription = value;
                base.RaisePropertyChanged();
            }
        }

        public bool HasSickLetter
        {
            get
            {
                return _hasSickLetter;
            }
            set
            {
                if (_hasSickLetter == value) return;
                _hasSickLetter = value;
                base.RaisePropertyChanged();
            }
        }
        
        public bool HasReferral
        {
            get
            {
                return _hasReferral;
            }
            set
            {
                if (_hasReferral == value) return;
                _hasReferral = value;
                base.RaisePropertyChanged();
            }
        }

        public ObservableCollection<DigitalCabinet> DigitalCabinet
        {
            get => digitalCabinet;
            set
            {
                // Skips notification when the same collection, or an equal one, is assigned again.
                if (Equals(DigitalCabinet, value)) return;
                digitalCabinet = value;
                base.RaisePropertyChanged();

                // The three open commands are expression-bodied properties that build a new
                // Command on each read. Raising their names makes bound controls fetch fresh
                // command objects whenever the cabinet list is replaced.
                RaisePropertyChanged("OpenSickLetterCommand");
                RaisePropertyChanged("OpenReferralCommand");
                RaisePropertyChanged("OpenPrescriptionCommand");
            }
        }

        public bool CanRetry
        {
            get { return _canRetry; }
            set
            {
                if (_canRetry == value) return;
                _canRetry = value;
                RaisePropertyChanged();
            }
        }

        #region Private Methods
        /// <summary>
        /// initData goes to the base and is otherwise ignored. The consultation to show comes from
        /// _selectedUser.ConsultationId in ViewIsAppearing.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
        }

        private async Task ProcessExaminationValues(Consultation consultation)
        {
           
        }

        /// <summary>
        /// Returns false when the device is online and at least one unprocessed SyncAction still
        /// has this consultation's id as its GroupingId. Otherwise it fills the page from the local
        /// database and returns true. When offline, it first shows a toast and then fills the page
        /// from whatever is stored locally.
        /// </summary>
        private async Task<bool> CheckFullyDownloaded(Guid id)
        {
            // Only warns and does not stop the method, because being offline is one of the two
            // cases that fill the page.
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                Acr.UserDialogs.UserDialogs.Instance.Toast("No available internet connection");

            // Worked case: online with 2 pending actions gives a count of 2, so the else branch
            // returns false. Online with 0 pending, or offline with any count, enters this branch.
            if ((await _repo.Database.Table<Torretec.Common.Sync.SyncAction>().Where(o => o.GroupingId == id
                && !o.Processed).CountAsync()) == 0 || !Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                Person pract = null;
                // Loads the consultation with its child relations recursively (second argument
                // true), so ConsultationType is available for the text below.
                ViewItem = await _repo.Database.GetWithChildrenAsync<Consultation>(id, true);

                // Workflow 8 is treated as completed. Any other id, 9 included, produces the
                // cancelled wording.
                bool completed = (ViewItem.WorkFlowId == 8);

                Title = completed ? "Process Completed" : "Process Cancelled";

                // The practitioner is looked up only when an id is stored. With no match, pract
                // stays null and the "with Dr." part is left out.
                if (ViewItem.PractitionerId.HasValue)
                    pract = await _repo.Database.Table<Person>().Where(o => o.Id == ViewItem.PractitionerId).FirstOrDefaultAsync();

                // Example: a practitioner named A B and workflow 8 give "Your virtual consultation
                // with Dr. A B was Completed on " followed by the date in dd MMM yyyy HH:mm form.
                Text = $"Your virtual consultation{(pract != null ? $" with Dr. {pract.FirstName} {pract.LastName}": "" )} was {(completed ? "Completed" : "Cancelled")} on {ViewItem.Datestamp:dd MMM yyyy HH:mm}";

                // When there is no practitioner, or the logged-in user is the practitioner, the
                // text is rewritten from the patient's side: consultation type name, patient name
                // and the lower-case outcome. A missing patient or type leaves those parts empty
                // instead of throwing.
                if (ViewItem.PractitionerId == null || ViewItem.PractitionerId == _cred.UserId)
                {
                    Patient patient = await _repo.Database.Table<Patient>().Where(o => o.Id == ViewItem.PatientId).FirstOrDefaultAsync();
                    Text = $"{ViewItem.ConsultationType?.Name} for {patient?.FirstName} {patient?.LastName} {(completed ? "completed" : "cancelled")} on {ViewItem.Datestamp:dd MMM yyyy HH:mm}";
                }


                // Documents are selected by _selectedUser.ConsultationId, not by the id argument.
                // ViewIsAppearing passes the consultation found by that same id, so the two match.
                List<DigitalCabinet> filtered = await _repo.Database.GetAllWithChildrenAsync<DigitalCabinet>(f => f.ReferenceId == _selectedUser.ConsultationId, true);
                // Counts map to text as follows: 0 gives "There are no documents available", 1
                // gives "The following document is available:", and 3 gives "The following 3
                // documents are available:".
                DocumentText = filtered.Count == 0 ? "There are no documents available" : "The following " + (filtered.Count > 1 ? $"{filtered.Count} " : "" ) + $"document{(filtered.Count == 1 ? "" : "s")} {(filtered.Count == 1 ? "is" : "are")} available:";
                ShowDocuments = filtered.Count > 0;

                // Each cabinet row becomes a list item titled with its date and friendly name. A
                // missing DigitalCabinetDocument leaves both ids as Guid.Empty and the path null.
                Documents = new ObservableCollection<DigitalCabinetGenericListItem>(filtered.Select(i => new DigitalCabinetGenericListItem
                {
                    Id = i.Id,
                    Title = $"{i.DateStamp:dd/MM/yyyy} {i.FriendlyDocumentName}",
                    Detail = i.Description,
                    DocumentCategoryId = i.DigitalCabinetDocument?.DocumentCategoryId ?? Guid.Empty,
                    DigitalCabinetDocumentId = i.DigitalCabinetDocument?.Id ?? Guid.Empty,
                    FilePath = i.DigitalCabinetDocument?.FilePath,
                    MainGroup = "Documents",
                    Command = new Command(async () =>
                    {
                        // Checked at tap time against the captured row, so an item with an empty
                        // file path shows a toast instead of launching.
                        if (string.IsNullOrEmpty(i.DigitalCabinetDocument?.FilePath))
                            Acr.UserDialogs.UserDialogs.Instance.Toast("Document is not yet downloaded");
                        else
                        {
                            // Hands the file to the platform through Xamarin.Essentials so another
                            // app can open it.
                            await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(i.DigitalCabinetDocument?.FilePath)});
                        }
                    })
                }).ToList());

                // Any exception while building the summary is caught and dropped. Summary then
                // keeps its earlier value, and the method still returns true.
                try
                {
                    List<QuestionnaireGroupAnswer> groupAnswers = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.ConsultationId == _selectedUser.ConsultationId).ToListAsync();

                    // QuestionnaireGroupId is nullable, so a row without it makes .Value throw,
                    // and the surrounding catch absorbs that.
                    List<Guid> groupIds = groupAnswers.Select(o => o.QuestionnaireGroupId.Value).ToList();

                    List<DigitalCabinetGenericListItem> lst = new List<DigitalCabinetGenericListItem>();

                    // Groups are fetched only for the answered ids, then sorted by Sequence so the
                    // summary sections follow questionnaire order.
                    var groups = await _repo.Database.Table<QuestionnaireGroup>().Where(o => groupIds.Contains(o.Id)).ToListAsync();

                    foreach (QuestionnaireGroup group in groups.OrderBy(o => o.Sequence))
                    {
                        // A null result means the group row could not be reloaded with its
                        // children. That group is skipped and the loop continues.
                        var controls = await GenerateSummaryForGroup(group.Id);
                        if (controls != null)
                            lst.AddRange(controls);
                    }

                    // Replaced as a whole, so the setter raises one change notification instead of
                    // one per item.
                    Summary = new ObservableCollection<DigitalCabinetGenericListItem>(lst);
                } catch { }

                return true;
            } else
            {
                return false;
            }
        }

        public ObservableCollection<DigitalCabinetGenericListItem> Summary
        {
            get => summary;
            set
            {
                if (Equals(Summary, value)) return;
                summary = value;

                RaisePropertyChanged(nameof(Summary));
            }
        }

        /// <summary>
        /// Builds the summary rows for one questionnaire group. It loads the group's controls,
        /// drops labels and file controls, reads this consultation's stored answers for the group,
        /// and emits one "Overview" row, in control order, for each control with a non-null answer.
        /// Returns null when the group row is not found.
        /// </summary>
        private async Task<List<DigitalCabinetGenericListItem>> GenerateSummaryForGroup(Guid questionnaireGroupId)
        {
            List<DigitalCabinetGenericListItem> lst = new List<DigitalCabinetGenericListItem>();

            var groups = await _repo.Database.GetAllWithChildrenAsync<QuestionnaireGroup>(o => o.Id == questionnaireGroupId, true);
            var medicalHistoryGroup = groups.FirstOrDefault();

            if (medicalHistoryGroup == null)
                return null;

            // GetControls builds the group's form controls for the current user, project and
            // permissions. Label and File controls are excluded here.
            var controls = (await medicalHistoryGroup.GetControls(_repo, _cred.UserId, new List<Torretec.Common.FormBuilder.Models.TorretecControl>(), App.SelectedProjectId, null, _selectedUser, App.UserPermissionWithRights))
                .Where(o => o.ControlType != Torretec.Common.FormBuilder.Models.TorretecControlType.Label
                && (o.ControlType != Torretec.Common.FormBuilder.Models.TorretecControlType.File));

            // Keyed by ControlId so answers can be matched to their controls. Two controls with
            // the same id make ToDictionary throw, which ends in the caller's catch.
            Dictionary<Guid, Torretec.Common.FormBuilder.Models.TorretecControl> controlDic = controls.ToDictionary(o => o.ControlId, i => i);
            Dictionary<string, object> answerDic = new Dictionary<string, object>();

            // Takes the first answer record for this consultation and group. It is then reloaded
            // with its children so its item answers can be read.
            var examItem = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.ConsultationId == _selectedUser.ConsultationId && o.QuestionnaireGroupId == questionnaireGroupId).FirstOrDefaultAsync();

            var answers = await _repo.Database.GetWithChildrenAsync<QuestionnaireGroupAnswer>(examItem.Id, true);

            foreach (var ans in answers.QuestionnaireItemPropertyItemAnswers)
            {
                if (controlDic.ContainsKey(ans.QuestionnaireItemPropertyItemId))
                {
                    // GetValue converts the stored answer using the matching control. Null results
                    // are left out, so those controls produce no row.
                    var test = answers.GetValue(ans, controlDic[ans.QuestionnaireItemPropertyItemId], null, _repo, _cred);

                    // Keys are the item id as a string. A second answer for the same item makes
                    // Dictionary.Add throw, which also ends in the caller's catch.
                    if (test != null)
                        answerDic.Add(ans.QuestionnaireItemPropertyItemId.ToString(), test);
                }
            }

            // secondaryGroups collects one HomeItemGroup per distinct control GroupName, numbered
            // by the list's count when first added: with controls in groups A, B, A, the group A
            // gets 0 and B gets 1. groups2 holds a single entry for this questionnaire group,
            // numbered 0, because it is recreated on every call.
            List<HomeItemGroup> secondaryGroups = new List<HomeItemGroup>();
            List<HomeItemGroup> groups2 = new List<HomeItemGroup>();

            foreach (var control in controls)
            {
                if (!answerDic.ContainsKey(control.ControlId.ToString()))
                    continue;

                if (secondaryGroups.FirstOrDefault(o => o.Name == control.GroupName) == null)
                    secondaryGroups.Add(new HomeItemGroup(secondaryGroups.Count, control.GroupName));

                if (groups2.FirstOrDefault(o => o.Name == medicalHistoryGroup.Name) == null)
                    groups2.Add(new HomeItemGroup(groups2.Count, medicalHistoryGroup.Name));

                // Each row reuses the shared group objects found by name, so rows of the same
                // group reference the same HomeItemGroup instance.
                lst.Add(new DigitalCabinetGenericListItem
                {
                    MainGroup = "Overview",
                    SecondaryGroup = secondaryGroups.FirstOrDefault(o => o.Name == control.GroupName),
                    Title = control.Text,
                    Detail = GetFriendlyValue(control, answerDic[control.ControlId.ToString()]),
                    Group = groups2.FirstOrDefault(o => o.Name == medicalHistoryGroup.Name)
                });
            }

            return lst;
        }

        public class ConsultationSummary
        {
            public string Group { get; set; }
            public string Question { get; set; }
            public string Answer { get; set; }
        }

        public ObservableCollection<SortDescriptorBase> SortDescriptors
        {
            get => sortDescriptors;
            set
            {
                if (!Equals(sortDescriptors, value))
                {
                    sortDescriptors = value;
                    RaisePropertyChanged(nameof(SortDescriptors));
                }
            }
        }

        /// <summary>
        /// SwitchBox answers are cast to bool: true takes the second lookup's DisplayText and false
        /// takes the first. Other controls with lookups show the DisplayText of the lookup whose Id
        /// matches the value ignoring case, or null when none matches. Controls without lookups
        /// show the value's ToString.
        /// </summary>
        private string GetFriendlyValue(Torretec.Common.FormBuilder.Models.TorretecControl control, object v)
        {
            switch (control.ControlType)
            {
                case Torretec.Common.FormBuilder.Models.TorretecControlType.SwitchBox:
                    return ((bool)v) ? control.ControlLookups.Skip(1).FirstOrDefault().DisplayText : control.ControlLookups.FirstOrDefault().DisplayText;
                default:
                    if (control.ControlLookups != null && control.ControlLookups.Count > 0)
                        return control.ControlLookups.FirstOrDefault(o => o.Id.ToLower() == v.ToString().ToLower())?.DisplayText;
                    else
                        return v?.ToString();
            }
        }

        /// <summary>
        /// Picks the newest PeachPayment for the loaded consultation by Datestamp, or null when
        /// none exists. ViewItem must already be set, or reading its Id throws.
        /// </summary>
        private async Task<bool> LoadPayment()
        {
            var query = _repo.Database.Table<PeachPayment>().Where(o => o.ConsultationId == ViewItem.Id);

            PeachPayment = await query.OrderByDescending(o => o.Datestamp).FirstOrDefaultAsync();

            return true;
        }

        /// <summary>
        /// Only defers to the base, so data returned from a popped page is not used here.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }

        public int WorkFlowId
        {
            get => workFlowId;
            set
            {
                if (workFlowId == value) return;
                workFlowId = value;

                RaisePropertyChanged(nameof(WorkFlowId));
            }
        }

        /// <summary>
        /// Only workflow ids 8 and 9 load the outcome. Any other id, or a missing consultation,
        /// leaves the page unfilled.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Read from the local database on each appearance, so returning to the page reloads
            // the outcome.
            var consultation = await _repo.Database.Table<Consultation>().Where(c => c.Id == _selectedUser.ConsultationId).FirstOrDefaultAsync();
            if (consultation != null && (consultation.WorkFlowId == 8 ||
                consultation.WorkFlowId == 9))
            {
                WorkFlowId = consultation.WorkFlowId;

                // Set before the check so the busy state shows while data loads. It is cleared
                // only when a check succeeds.
                IsFetchingData = true;

                if (!await CheckFullyDownloaded(consultation.Id))
                {
                    // Any earlier subscription is removed first, and the subscription ends once
                    // the page loads or disappears. Sync messages whose GroupingId belongs to other
                    // consultations are ignored.
                    MessagingCenter.Unsubscribe<string, Guid>(this, "GroupingId");
                    MessagingCenter.Subscribe<string, Guid>(this, "GroupingId", async (b, args) =>
                    {
                        if (args == consultation.Id)
                        {
                            // Each matching message reruns the whole check. While actions are
                            // still pending, the check returns false and the page keeps fetching.
                            if (await CheckFullyDownloaded(consultation.Id))
                            {
                                MessagingCenter.Unsubscribe<string, Guid>(this, "GroupingId");
                                IsFetchingData = false;
                            }
                        }
                    });
                }
                else
                    IsFetchingData = false;
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            MessagingCenter.Unsubscribe<string, Guid>(this, "GroupingId");
        }

        private bool _IsFetchingData;
        /// <summary>
        /// True from the start of a qualifying load until CheckFullyDownloaded succeeds. For
        /// workflows other than 8 or 9 it is never set.
        /// </summary>
        public bool IsFetchingData
        {
            get { return _IsFetchingData; }
            set
            {
                if (_IsFetchingData == value)
                    return;

                _IsFetchingData = value;
                RaisePropertyChanged();
            }
        }

        private ICommand _gotoDigitalFileCabinetCommand;
        /// <summary>
        /// Created on first read and cached, so bindings get the same command instance each time.
        /// </summary>
        public ICommand GotoDigitalFileCabinetCommand
        {
            get
            {
                if (_gotoDigitalFileCabinetCommand == null)
                {
                    _gotoDigitalFileCabinetCommand = new Command(async () =>
                    {
                        await GoToDigitalCabinet();
                    });
                }

                return _gotoDigitalFileCabinetCommand;
            }
        }

        private ICommand _textConsultationCommand;
        public ICommand TextConsultationCommand
        {
            get
            {
                if (_textConsultationCommand == null)
                {
                    _textConsultationCommand = new Command(async () =>
                    {
                        // Passes the consultation id as init data to the thread page, pushed
                        // non-modally with animation. ViewItem must be loaded first.
                        await CoreMethods.PushPageModel<ConsultationThreadPageModel>(ViewItem.Id, false, true);
                    });
                }

                return _textConsultationCommand;
            }
        }

        /// <summary>
        /// Replaces the shell's detail page with a newly resolved digital cabinet page instead of
        /// pushing onto this page's navigation stack.
        /// </summary>
        private async Task GoToDigitalCabinet()
        {
            var dcPage = FreshPageModelResolver.ResolvePageModel<DigitalCabinetPageModel>();
            _shell.SetDetailPageExternally(dcPage, true);
        }

        private ICommand _retryItem;
        public ICommand RetryCommand
        {
            get
            {
                if (_retryItem == null)
                    _retryItem = new Command(async () =>
                    {
                        // Pops this page as a modal page (first argument true), unlike Cancel and
                        // Close, which pop non-modally.
                        await CoreMethods.PopPageModel(true, true);
                    });
                return _retryItem;
            }
        }

        private ICommand _cancelItem;
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelItem == null)
                    _cancelItem = new Command(async () =>
                    {
                        // With a previous page model the page is popped. Otherwise the shell
                        // navigates to the Profile route.
                        if (this.PreviousPageModel != null)
                            await CoreMethods.PopPageModel(false, true);
                        else
                        {
                            _shell.ExternalNavigateTo("Profile");
                        }
                    });
                return _cancelItem;
            }
        }

        /// <summary>
        /// Built anew on each read. Without a previous page, it calls NavigateHome in the patient
        /// app and NavigatePatientHome otherwise. Both calls need _shell to be the concrete
        /// ShellMasterDetailContainer, or the cast throws.
        /// </summary>
        public Command CloseCommand => new Command(async () =>
        {
            if (this.PreviousPageModel != null)
                await CoreMethods.PopPageModel(false, true);
            else
            {
                if (_selectedUser.IsPatientApp)
                    ((ShellMasterDetailContainer)_shell).NavigateHome();
                else
                    ((ShellMasterDetailContainer)_shell).NavigatePatientHome();
            }
        });

        /// <summary>
        /// Takes the first cabinet entry whose document is in the sick letter category. If none is
        /// found, null is passed and OpenDocument reports it with a toast. The referral and
        /// prescription commands work the same way with their own categories.
        /// </summary>
        public Command OpenSickLetterCommand => new Command(() =>
        {
            var document = DigitalCabinet.Where(d => d.DigitalCabinetDocument.DocumentCategoryId == Repository.Constants.DocumentCategories.SickLetter).Select(d => d.DigitalCabinetDocument).FirstOrDefault();
            OpenDocument(document);
        });

        public Command OpenReferralCommand => new Command(() =>
        {
            var document = DigitalCabinet.Where(d => d.DigitalCabinetDocument.DocumentCategoryId == Repository.Constants.DocumentCategories.Referral).Select(d => d.DigitalCabinetDocument).FirstOrDefault();
            OpenDocument(document);
        });

        public Command OpenPrescriptionCommand => new Command(() =>
        {
            var document = DigitalCabinet.Where(d => d.DigitalCabinetDocument.DocumentCategoryId == Repository.Constants.DocumentCategories.Prescription).Select(d => d.DigitalCabinetDocument).FirstOrDefault();
            OpenDocument(document);
        });

        /// <summary>
        /// A null document shows "No file to open". Any exception from the file provider is
        /// reported as a missing PDF viewer.
        /// </summary>
        private void OpenDocument(DigitalCabinetDocument doc)
        {
            if (doc != null)
            {
                try
                {
                    _fileProvider.OpenFile(doc.FilePath);
                }
                catch (Exception)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Toast("Please download pdf viewer to view files");
                }
            }
            else
                Acr.UserDialogs.UserDialogs.Instance.Toast("No file to open");
        }


        #endregion
    }
}
