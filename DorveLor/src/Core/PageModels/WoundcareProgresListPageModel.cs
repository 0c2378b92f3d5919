/*
 * Lists the wound care progress entries of the current consultation. Opening, adding and editing
 * go to another page through a MessagingCenter message rather than direct navigation. Selecting a
 * row and the Edit action both send the entry's id, adding sends Guid.Empty, and Delete removes
 * the entry from the database and, on success, from the bound collection.
 */
using Acr.UserDialogs;
using CYVOVAN.Core.Models.Mobile;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DorveLor.Core.PageModels
{
    public class WoundcareProgresListPageModel : BaseListPageModel
    {
        WoundcareProgres _selectedItem;
        private ObservableCollection<WoundcareProgres> _items;

        public WoundcareProgresListPageModel()
        {
            ItemName = " Woundcare Progress";
        }
        public WoundcareProgres SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (Equals(_selectedItem, value))
                    return;
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");

                // Any non-null selection opens the detail without awaiting it. Selecting the same
                // item again raises nothing, because the equality check returns first.
                if (_selectedItem != null)
                    OpenDetail(_selectedItem);
            }
        }

        public ObservableCollection<WoundcareProgres> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                    return;
                _items = value;
                RaisePropertyChanged("Items");
            }
        }

        public override async Task<int> DefaultLoadCustomDataAsync(object currentItem = null)
        {
            try
            {
                // Entries are filtered on the consultation id as their assessment id, with
                // children loaded.
                Items = new ObservableCollection<WoundcareProgres>(await Database.Database.GetAllWithChildrenAsync<WoundcareProgres>(o => o.WoundcareAssessmentId == SelectedUser.ConsultationId.Value, true));
            }
            catch (Exception)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Could not load");
            }

            // Returns 0 when a load failed before Items was ever set. A failure after an earlier
            // load returns the old count.
            return Items?.Count ?? 0;
        }

        public async Task OpenDetail(WoundcareProgres itemDetail)
        {
            // The tuple carries patient id, consultation id and progress entry id, in that order,
            // under the SelectedProgress key.
            Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedProgress",
                new Tuple<Guid, Guid, Guid>(SelectedUser.SelectedPatientId.Value, SelectedUser.ConsultationId.Value,
                    itemDetail.Id));
        }

        public override async Task DefaultCustomAddNew()
        {
            // Sends the same message as OpenDetail, with Guid.Empty in place of an entry id.
            Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedProgress",
                new Tuple<Guid, Guid, Guid>(SelectedUser.SelectedPatientId.Value, SelectedUser.ConsultationId.Value,
                    Guid.Empty));
        }


        public override async Task DefaultClickActions(object item)
        {
            WoundcareProgres itemDetail = (WoundcareProgres)item;
            var action = await base.CoreMethods.DisplayActionSheet("Actions", "Cancel", null, new[] { "Edit this " + ItemName, "Delete this " + ItemName });
            // Labels are matched by substring, so Cancel or a dismissed sheet falls through both
            // cases and does nothing.
            switch (action)
            {
                case string a when a.Contains("Edit"):
                    {
                        await OpenDetail(itemDetail);
                        break;
                    }
                case string a when a.Contains("Delete"):
                    {
                        bool success = await Database.Delete(itemDetail, false, false);
                        if (success)
                        {
                            // The list is updated only after the database reports success, keeping
                            // the view in step with storage.
                            Items.Remove(itemDetail);
                            UserDialogs.Instance.Toast("Sucessfully Removed " + ItemName);
                        }
                        else
                            UserDialogs.Instance.Toast("Oops! Something went wrong deleting the " + ItemName);
                        break;
                    }

            }
        }
    }
}
