/*
 * Backs the lookup popup by holding the full item list in Contacts and the shown subset in
 * FilteredContacts, and narrowing that subset as SearchText changes. Without SearchEndpoint the
 * filtering is local. With it, SearchOnline waits 300 ms, cancels any earlier request and replaces
 * FilteredContacts with the server's results. Setting SelectedLookup raises OnClose, which the
 * owning entry uses to read the pick and close the popup.
 */
using System.Windows.Input;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace OBRETOR.PageModels
{
    using Torretec.Common;
    using PropertyChanged;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The attribute adds change notification to the public auto-properties, so updates to
    /// FilteredContacts, NoContacts and Loading reach the view.
    /// </summary>
    [AddINotifyPropertyChangedInterface]

    public class DropSearchPageModel
    {
        private readonly IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        private readonly ICredentialService _creds;
        private readonly IWebApiComms _comms;

        private bool _initialValueSet;


        /// <summary>
        /// Belongs to the latest online search; cancelling it stops a pending delay or makes a late
        /// response be discarded.
        /// </summary>
        CancellationTokenSource tokenSource;
        CancellationToken token;

        public DropSearchPageModel(IRepoService<SQLite.SQLiteAsyncConnection> repo, ICredentialService creds, IWebApiComms comms)
        {
            _creds = creds;
            _repo = repo;
            _comms = comms;

        }

        /// <summary>
        /// Copies the lookups into Contacts and shows all of them. SelectedLookup is set here
        /// before any OnClose handler can be attached, so construction raises no close. The web
        /// client comes from the FreshTinyIoC container.
        /// </summary>
        public DropSearchPageModel(List<ControlLookup> lookups, ControlLookup selected)
        {
            Contacts = new ObservableCollection<ControlLookup>(lookups);
            if (Contacts.Count == 0)
            {
                NoContacts = true;
            }
            else
            {
                NoContacts = false;
            }

            FilteredContacts = Contacts;
            SelectedLookup = selected;

            _comms =
                FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IWebApiComms>();
        }

        public Guid? FilteredValue { get; set; }
        public string SearchEndpoint { get; set; }
        public bool SearchOnFilteredValue { get; set; }
        public bool IsLocalData { get; set; } = true;


        public bool NoContacts { get; set; }

        public bool Loading { get; set; }
        private string _searchText;

        /// <summary>
        /// Shape of each online result: Id becomes the lookup's Id string, and VehicleMakeId, or
        /// else VehicleModelId, becomes its ValueForVisible.
        /// </summary>
        public class SearchLookupModel
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string VehicleModelId { get; set; }
            public string VehicleMakeId { get; set; }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;
                _searchText = value;

                // Clearing the text cancels a pending online search and restores the full list.
                if (string.IsNullOrEmpty(_searchText))
                {
                    tokenSource?.Cancel();
                    IsLocalData = true;
                    FilteredContacts = Contacts;

                }
                else if(string.IsNullOrEmpty(SearchEndpoint))
                {
                    FilteredContacts = new ObservableCollection<ControlLookup>((
                        Contacts.Where(o =>
                        {
                            // Case-insensitive substring match on DisplayText or DetailText. A
                            // non-empty FilteredValue also requires ValueForVisible to equal its
                            // string form, whatever SearchOnFilteredValue says.
                            if ((o.DisplayText != null && o.DisplayText.ToLower().Contains(_searchText.ToLower())) || (o.DetailText != null && o.DetailText.ToLower().Contains(_searchText.ToLower())))
                            {
                                if (FilteredValue != null && FilteredValue != Guid.Empty)
                                {
                                    return (o.ValueForVisible != null ? o.ValueForVisible : null) ==
                                           FilteredValue.ToString();
                                }

                                return true;
                            }

                            return false;
                        })).ToList());
                }
                else
                {
                    SearchOnline(_searchText, SearchEndpoint, SearchOnFilteredValue, FilteredValue);
                }

                // In the online case FilteredContacts still holds the earlier list here; the
                // search task sets NoContacts again when its results arrive.
                if (FilteredContacts.Count == 0)
                {
                    NoContacts = true;
                }
                else
                {
                    NoContacts = false;
                }
            }
        }

        /// <summary>
        /// The 300 ms delay debounces typing: each call cancels the previous token, so only the
        /// last call within that window reaches the server.
        /// </summary>
        public void SearchOnline(string searchText, string searchEndpoint,bool searchFilteredValue,Guid? filteredValue)
        {
            IsLocalData = false;

            if (tokenSource != null)
                tokenSource.Cancel();
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
            var localToken = token;
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await Task.Delay(300, localToken);

                    Loading = true;
                    // With endpoint "api/find/", searchFilteredValue true and text "ab", the
                    // address is "api/find/{filteredValue}/ab"; with false it is "api/find/ab". An
                    // empty text leaves only the endpoint and the optional segment.
                    var res = await _comms.GetAsync<List<SearchLookupModel>>($"{searchEndpoint}{(!searchFilteredValue ? "" : $"{filteredValue}/")}{searchText}");
                    // A newer search cancelled this one while the request ran, so its results are
                    // dropped.
                    if (localToken.IsCancellationRequested)
                        return;

                    if (res.Success)
                    {
                        FilteredContacts = new ObservableCollection<ControlLookup>((res.Data.Select(o => new ControlLookup(o.Id.ToString(), o.Name, false) { ValueForVisible = o.VehicleMakeId ?? o.VehicleModelId }).ToList()));
                    }
                    else
                    {
                        // On failure FilteredContacts keeps its previous items.
                        Acr.UserDialogs.UserDialogs.Instance.Toast($"Could not search online");
                    }

                    
                    if (FilteredContacts.Count == 0)
                    {
                        NoContacts = true;
                    }
                    else
                    {
                        NoContacts = false;
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch(Exception)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Toast($"Could not search online");
                }

                finally
                {
                    // Runs on cancel and failure too, so Loading is reset on every path.
                    Loading = false;
                }
            }, token);
        }

        public ObservableCollection<ControlLookup> FilteredContacts { get; set; } =
            new ObservableCollection<ControlLookup>();

        public ObservableCollection<ControlLookup> Contacts { get; set; }
        private ControlLookup _selectedLookup;

        /// <summary>
        /// Any change, including to null, raises OnClose; setting the same item again does nothing.
        /// </summary>
        public ControlLookup SelectedLookup
        {
            get => _selectedLookup;
            set
            {

                if (Equals(_selectedLookup, value))
                    return;
                _selectedLookup = value;
                OnClose?.Invoke(this, null);
            }
        }


        private ICommand _clearCommand;
        public ICommand ClearCommand
        {

            get
            {
                // Clears the pick, so the entry's handler empties its selection and closes the
                // popup.
                return _clearCommand ?? (_clearCommand = new Xamarin.Forms.Command(async o =>
                {
                    SelectedLookup = null;
                    OnClose?.Invoke(this, null);
                }));
            }
        }

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {

            get
            {
                return _cancelCommand ?? (_cancelCommand = new Xamarin.Forms.Command(async  o =>
                {
                    // Closes the popup without touching SelectedLookup, so the entry keeps its
                    // previous selection.
                    await PopupNavigation.Instance.PopAllAsync();
                }));
            }
        }


        /// <summary>
        /// Raised with this model as sender and null args; handlers cast the sender to read
        /// SelectedLookup.
        /// </summary>
        public event EventHandler OnClose;
        
    }
}
