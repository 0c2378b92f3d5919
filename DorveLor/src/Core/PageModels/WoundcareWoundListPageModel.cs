/*
 * Lists the wounds recorded under the current consultation and sends open, add and edit requests
 * as PatientSelectedMessage messages keyed SelectedWoundcareWound. The consultation used for
 * loading comes from an ISelectedUser resolved once from the IoC container and cached. The
 * messages read the base class's SelectedUser instead. Delete removes a wound from storage and, on
 * success, from Items.
 */
using Acr.UserDialogs;
using CYVOVAN.Core.Models.Mobile;
using Xamarin.Essentials;
using DorveLor.Providers.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DorveLor.Core.PageModels
{
    public class WoundcareWoundListPageModel : BaseListPageModel
    {
        WoundcareWound _selectedItem;
        private ObservableCollection<WoundcareWound> _items;

        /// <summary>
        /// Resolved lazily on the first load and reused afterwards.
        /// </summary>
        ISelectedUser _patientCreds;

        public WoundcareWoundListPageModel()
        {
            ItemName = " Wound";
        }
        public WoundcareWound SelectedItem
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

                // Any non-null selection opens the wound straight away without awaiting.
                // Re-selecting the same wound does nothing.
                if (_selectedItem != null)
                    OpenDetail(_selectedItem);
            }
        }

        public ObservableCollection<WoundcareWound> Items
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
                // A resolve failure lands in the catch below and shows the load toast.
                if(_patientCreds == null)
                    _patientCreds = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<ISelectedUser>();

                // Wounds are matched on the consultation id as their assessment id and loaded with
                // their children.
                Items = new ObservableCollection<WoundcareWound>(await Database.Database.GetAllWithChildrenAsync<WoundcareWound>(o => o.WoundcareAssessmentId == _patientCreds.ConsultationId, true));
            }
            catch (Exception)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Could not load");
            }

            // Returns 0 when no list was ever loaded. After a failed reload the previous count is
            // returned.
            return Items?.Count ?? 0;
        }

        public async Task OpenDetail(WoundcareWound itemDetail)
        {
            // Tuple order is patient id, consultation id, wound id.
            Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedWoundcareWound",
                new Tuple<Guid, Guid, Guid>(SelectedUser.SelectedPatientId.Value, SelectedUser.ConsultationId.Value,
                    itemDetail.Id));
        }

        public override async Task DefaultCustomAddNew()
        {
            // Same message as OpenDetail, but with Guid.Empty where the wound id goes.
            Xamarin.Forms.MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedWoundcareWound",
                new Tuple<Guid, Guid, Guid>(SelectedUser.SelectedPatientId.Value, SelectedUser.ConsultationId.Value,
                    Guid.Empty));
        }


        public override async Task DefaultClickActions(object item)
        {
            WoundcareWound itemDetail = (WoundcareWound)item;
            var action = await base.CoreMethods.DisplayActionSheet("Actions", "Cancel", null, new[] { "Edit this " + ItemName, "Delete this " + ItemName });
            // The chosen label is matched by substring, so Cancel or a dismissed sheet matches
            // neither case.
            switch (action)
            {
                case string a when a.Contains("Edit"):
                    {
                        await OpenDetail(itemDetail);
                        break;
                    }
                case string a when a.Contains("Delete"):
                    {
                        // Items is left untouched when the delete fails, and the failure toast is
                        // shown instead.
                        bool success = await Database.Delete(itemDetail, false, false);
                        if (success)
                        {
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
