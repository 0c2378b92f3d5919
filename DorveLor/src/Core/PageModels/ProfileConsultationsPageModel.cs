/*
 * Lists the consultations of the currently selected person as cards. Each time the view appears,
 * the local SQLite store is queried and the results are mapped to card models. Those cards drive
 * the bound list and the empty-state flag. Picking a card broadcasts the person id and
 * consultation id over MessagingCenter. A separate MessagingCenter subscription mirrors a shared
 * loading flag into MasterLoading.
 */
using Acr.UserDialogs;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Controls.Models;
using DorveLor.Providers.Interfaces;
using Torretec.Interfaces;
using Repository.Models.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    public class ProfileConsultationsPageModel : FreshMvvm.FreshBasePageModel
    {
        IShellMasterDetailContainer _shell;
        IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        IWebApiComms _webApi;
        ICredentialService _cred;
        ISelectedUser _selectedUser;

        public ProfileConsultationsPageModel(IShellMasterDetailContainer shell, IRepoService<SQLite.SQLiteAsyncConnection> repo, IWebApiComms webApi, ICredentialService cred, ISelectedUser selectedUser)
        {
            _shell = shell;
            _repo = repo;
            _webApi = webApi;
            _cred = cred;
            _selectedUser = selectedUser;

            // Keyed by the string "MasterLoading" rather than this instance, so any string sender
            // publishing "Loading" with a bool updates the flag.
            MessagingCenter.Instance.Subscribe<string, bool>("MasterLoading", "Loading", (o, i) => { MasterLoading = i; });
        }


        public override void Init(object initData)
        {
            base.Init(initData);
        }


        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }

        private bool _masterLoading;
        public bool MasterLoading
        {
            get { return _masterLoading; }
            set
            {
                // Skipping equal values avoids raising PropertyChanged when the flag has not
                // changed.
                if (_masterLoading == value) return;
                _masterLoading = value;
                RaisePropertyChanged("MasterLoading");
            }
        }


        /// <summary>
        /// Reloads on every appearance, so the list reflects changes made on other pages since it
        /// was last shown.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            UserDialogs.Instance.ShowLoading("Loading...");

            // Keeps only the selected person's consultations, excluding workflow id 23, with the
            // newest Datestamp first; related type and workflow rows are loaded with them for the
            // card text.
            var consultations = (await _repo.Database.GetAllWithChildrenAsync<Consultation>(w => w.PatientId == _selectedUser.SelectedPersonId && w.WorkFlowId != 23)).OrderByDescending(c => c.Datestamp);

            var l = new System.Collections.Generic.List<GenericCardModel>();
            foreach (var item in consultations)
            {
                // A missing consultation type gives an empty title, and a missing workflow leaves
                // Status null.
                l.Add(new GenericCardModel
                {
                    Id = item.Id,
                    Title = item.ConsultationType?.Name ?? "",
                    Status = item.Workflow?.Name,
                    Date = item.ConsultationDate.ToString("dd MMM yyyy") ?? "",
                });
            }

            // Assigning a new collection goes through the ListItems setter, which also recomputes
            // IsEmpty.
            ListItems = new ObservableCollection<GenericCardModel>(l);
            UserDialogs.Instance.HideLoading();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
        }

        private ObservableCollection<GenericCardModel> _listItems;
        public ObservableCollection<GenericCardModel> ListItems
        {
            get
            {
                return _listItems;
            }
            set
            {
                // For collections this compares references, so each freshly built list is
                // accepted.
                if (object.Equals(ListItems, value))
                    return;
                _listItems = value;
                // Zero consultations give Count 0, so IsEmpty becomes true; one or more give
                // false.
                IsEmpty = value.Count < 1;
                RaisePropertyChanged("ListItems");
            }
        }

        private bool _isEmpty;
        public bool IsEmpty
        {
            get { return _isEmpty; }
            set
            {
                if (_isEmpty == value) return;
                _isEmpty = value;
                RaisePropertyChanged("IsEmpty");
            }
        }

        private GenericCardModel _selectedItem;
        public GenericCardModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (object.Equals(_selectedItem, value))
                    return;
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");

                // Clearing the selection to null sends no message; only a real pick notifies
                // listeners with the person id and card Id.
                if (value != null)
                    MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation", new SelectedConsultationModel(_selectedUser.SelectedPersonId, value.Id));
            }
        }

    }
}
