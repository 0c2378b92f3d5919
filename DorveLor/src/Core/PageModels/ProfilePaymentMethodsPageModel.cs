/*
 * Lists the signed-in user's saved cards from the local SQLite store, lets the user make one card
 * primary or delete it, and registers a new card through a Peach payment checkout. The list loads
 * when the view appears, unless checkoutInProgress is set. Adding a card fetches a registration
 * from the web API and keeps its checkout id in _checkOutId. It then starts the checkout on the
 * payment service and saves the registration locally. The service's OnResult event sends the
 * resource path back to the API, stores the returned records and reloads the list, while OnError
 * ends the attempt.
 */
using Acr.UserDialogs;
using FreshMvvm;
using DorveLor.Core.Controls.Models;
using Torretec.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using CYVOVAN.Core.Models.Mobile;

namespace DorveLor.Core.PageModels
{
    public class ProfilePaymentMethodsPageModel : FreshBasePageModel
	{
        private IShellMasterDetailContainer _shell;
        private IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        private IWebApiComms _webApi;
        private ICredentialService _cred;
        private IPeachPayment _peachPayment;
        /// <summary>
        /// Set by AddNewItemCommand when the token request succeeds. OnResult ignores events while
        /// this is null or empty and clears it after a server response, so only one result per
        /// checkout gets posted.
        /// </summary>
        private string _checkOutId;
        ObservableCollection<GenericCardModel> _listItems;
        bool _isEmpty;
        /// <summary>
        /// While true, ViewIsAppearing skips reloading the list; both payment event handlers reset
        /// it to false.
        /// </summary>
        bool checkoutInProgress;

        public ProfilePaymentMethodsPageModel(IShellMasterDetailContainer shell, IRepoService<SQLite.SQLiteAsyncConnection> repo, IWebApiComms webApi, ICredentialService cred, IPeachPayment peachPayment)
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cred = cred;
            _peachPayment = peachPayment;

            // OnResult completes the registration that AddNewItemCommand starts, and OnError
            // abandons it; both update the same loading flags this page binds.
            _peachPayment.OnError += _peachPayment_OnError;

            _peachPayment.OnResult += _peachPayment_OnResult;
        }

        public override void Init(object initData)
        {
            base.Init(initData);
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            if (!checkoutInProgress)
                await LoadData();
        }

        /// <summary>
        /// Reads only the current user's rows with RegistrationSuccess true and replaces ListItems
        /// wholesale, so IsEmpty is recomputed. For Last4Digits "1234" expiring March 2027 the card
        /// shows "**** **** **** 1234" and Date "03/2027"; a null expiry gives an empty Date and a
        /// Detail ending in " - ". Always returns true.
        /// </summary>
        private async Task<bool> LoadData()
        {
            UserDialogs.Instance.ShowLoading("Loading...");
            // Descending order on a nullable date puts cards with no expiry last, since LINQ's
            // default comparer ranks null below every value.
            var consultations = (await _repo.Database.GetAllWithChildrenAsync<PeachUserRegistration>(w => w.UserId == _cred.UserId && w.RegistrationSuccess == true)).OrderByDescending(c => c.CardExpiryDate);
            var l = new List<GenericCardModel>();
            foreach(var item in consultations)
            {
                l.Add(new GenericCardModel 
                {
                    Id = item.Id,
                    Title = "**** **** **** " + item.Last4Digits,
                    Detail = item.CardHolder + " - " + item.CardExpiryDate?.ToString("MM/yyyy"),
                    Date = item.CardExpiryDate?.ToString("MM/yyyy") ?? "",
                    IsDefault = item.IsDefault ?? false
                });
            }
            ListItems = new ObservableCollection<GenericCardModel>(l);
            UserDialogs.Instance.HideLoading();
            return true;
        }

        public ObservableCollection<GenericCardModel> ListItems
        {
            get
            {
                return _listItems;
            }
            set
            {
                // Equals compares references here, so any newly built collection is accepted;
                // value must not be null because Count is read.
                if (Equals(ListItems, value)) return;
                _listItems = value;
                // IsEmpty is computed only when a whole collection is assigned, not when items are
                // later removed from the current one.
                IsEmpty = value.Count < 1;
                RaisePropertyChanged(nameof(ListItems));
            }
        }
        public bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
            set
            {
                if (_isEmpty == value) return;
                _isEmpty = value;
                RaisePropertyChanged(nameof(IsEmpty));
            }
        }

        bool _loadingPayment;
        public bool LoadingPayment
        {
            get
            {
                return _loadingPayment;
            }
            set
            {
                if (_loadingPayment == value) return;
                _loadingPayment = value;
                RaisePropertyChanged(nameof(LoadingPayment));
            }
        }

        string _loadingText;
        public string LoadingText
        {
            get
            {
                return _loadingText;
            }
            set
            {
                if (string.Equals(_loadingText, value, StringComparison.Ordinal)) return;
                _loadingText = value;
                RaisePropertyChanged(nameof(LoadingText));
            }
        }

        GenericCardModel _selectedItem;
        public GenericCardModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (Equals(_selectedItem, value)) return;
                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
                // The setter returns at once; the action sheet and storage work run later on the
                // main thread. Each pass ends by setting SelectedItem to null, which re-enters
                // this setter, and the queued null pass stops at the early return.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (value != null)
                    {
                        string result = "Cancel";
                        // The current default card is offered only deletion, not "Make this my
                        // primary card".
                        if (!value.IsDefault)
                            result = await CoreMethods.DisplayActionSheet(value.Title, "Cancel", null, "Make this my primary card", "Delete this card");
                        else result = await CoreMethods.DisplayActionSheet(value.Title, "Cancel", null, "Delete this card");

                        // Choices are matched by substring: only the primary option contains
                        // "primary" and only the delete option contains "Delete".
                        if (result != null && result.Contains("primary"))
                        {
                            // Every existing default for the user is cleared before the chosen
                            // card is flagged, so this path leaves the chosen card as the user's
                            // only default.
                            var oldDefault = await _repo.Database.Table<PeachUserRegistration>().Where(z => z.UserId == _cred.UserId && z.IsDefault == true).ToListAsync();
                            foreach (var olditem in oldDefault)
                            {
                                olditem.IsDefault = false;
                                await _repo.InsertOrUpdate(olditem, olditem.ServerCreated, olditem.ServerCreated);
                            }
                            var newDefault = await _repo.Database.Table<PeachUserRegistration>().Where(z => z.Id == value.Id).FirstOrDefaultAsync();
                            newDefault.IsDefault = true;
                            await _repo.InsertOrUpdate(newDefault, newDefault.ServerCreated, newDefault.ServerCreated);
                            // The list is rebuilt from storage so each card's IsDefault, and the
                            // options offered next time, reflect the change.
                            await LoadData();
                        }
                        else if (result != null && result.Contains("Delete"))
                        {
                            var item = await _repo.Database.Table<PeachUserRegistration>().Where(a => a.Id == value.Id).FirstOrDefaultAsync();
                            if (item != null)
                            {
                                if (await _repo.Delete(item, item.ServerCreated, item.ServerCreated))
                                {
                                    // On a successful delete only the in-memory entry is removed;
                                    // the list is not reloaded from storage.
                                    ListItems.Remove(value);
                                    UserDialogs.Instance.Toast("Sucessfully Removed card");
                                }
                                else
                                    UserDialogs.Instance.Toast("Oops! Something went wrong deleting the card");
                            }
                        } 
                        else if(result != null && result.Contains("Cancel"))
                        { 
                            SelectedItem = null;
                        }
                    }

                    // Clearing the selection after every outcome lets the same card be tapped
                    // again.
                    SelectedItem = null;
                });
            }
        }
        ICommand _newItem;
        public ICommand AddNewItemCommand
        {
            get
            {
                // Created on first access and cached in _newItem, so bindings reuse one command.
                return _newItem ?? (_newItem = new Command(async () =>
                {
                    var confirmPayment = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                    {
                        Title = "R1 Reservation",
                        Message = "To be able to verify and store the card details R1 will be reserved on the new card."
                    });
                    // Nothing is requested unless the user accepts the R1 reservation.
                    if (!confirmPayment) return;

                    LoadingText = "Loading payment...";
                    LoadingPayment = true;
                    // The registration token comes back as a PeachUserRegistration whose
                    // CheckoutId drives the rest of the flow.
                    var peachUserRegistration = await _webApi.GetAsync<PeachUserRegistration>("api/peachPaymentsHelper/registrationToken", "", false, false);
                    if (peachUserRegistration.Success)
                    {
                        _checkOutId = peachUserRegistration.Data.CheckoutId;
                        LoadingText = "Waiting for payment to complete...";

                        peachUserRegistration.Data.ServerCreated = true;
                        // On iOS the checkout is launched via MainThread; on other platforms it is
                        // called directly from the command's continuation.
                        if(Device.RuntimePlatform =="iOS")
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                _peachPayment.ProcessCheckout(_checkOutId);
                            });
                        }
                        else
                            _peachPayment.ProcessCheckout(_checkOutId);

                        // The registration is saved locally after the checkout starts. LoadData
                        // lists it only once a stored copy has RegistrationSuccess true, which
                        // OnResult's save can provide.
                        await _repo.InsertOrUpdate(peachUserRegistration.Data);
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("Could not load payment");
                        LoadingPayment = false;
                        return;
                    }
                }));
            }
        }

        /// <summary>
        /// Ends the attempt and hides the overlay but leaves _checkOutId set, so a later OnResult
        /// for the same checkout would still be posted.
        /// </summary>
        private void _peachPayment_OnError(object sender, IPeachPaymentError e)
        {
            checkoutInProgress = false;
            LoadingPayment = false;
            UserDialogs.Instance.Alert("Could not create payment");
        }

        private void _peachPayment_OnResult(object sender, IPeachPaymentTransaction e)
        {
            if (string.IsNullOrEmpty(_checkOutId))
                return;

            checkoutInProgress = false;

            // A null transaction only hides the overlay; _checkOutId stays set.
            if (e == null)
            {
                LoadingPayment = false;
                return;
            }

            // The server call runs in a background task whose result is discarded, so the event
            // handler returns without waiting for the save or reload.
            _ = Task.Factory.StartNew(async () =>
            {
                // Sends the checkout id with the transaction's resource path; the response pairs
                // the updated registration with the payment record, either of which may be null.
                var results = await _webApi.PostAsync<Tuple<PeachUserRegistration,PeachPayment>>("api/peachPaymentsHelper/regResult", new { checkoutId = _checkOutId, resultPath = e.ResourcePath });
                if (results.Success)
                {
                    if (results.Data.Item1 != null)
                        await _repo.InsertOrUpdate(results.Data.Item1);

                    if(results.Data.Item2 != null)
                        await _repo.InsertOrUpdate(results.Data.Item2);

                    LoadingPayment = false;

                    // The card list is reloaded only when a registration came back with
                    // RegistrationSuccess true. Otherwise up to two alerts appear, the payment's
                    // description before the registration's.
                    if(results.Data.Item1?.RegistrationSuccess.GetValueOrDefault() == true)
                    {
                        await LoadData();
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(results.Data.Item2?.ResultCodeDescription))
                            UserDialogs.Instance.Alert(results.Data.Item2?.ResultCodeDescription);
                        if (!string.IsNullOrEmpty(results.Data.Item1?.ResultCodeDescription))
                            UserDialogs.Instance.Alert(results.Data.Item1.ResultCodeDescription);
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Error occurred");
                    LoadingPayment = false;
                }
                // Cleared after both successful and failed responses, so repeated result events
                // for this checkout are ignored by the guard above.
                _checkOutId = null;
            });
        }
    }
}
