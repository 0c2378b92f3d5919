/*
 * Page-model state for a view that lists form controls: the form builder they belong to, the
 * controls themselves, the selected control and a count caption. Each setter ignores a value equal
 * to the current one and otherwise raises PropertyChanged so bound views refresh. No code in this
 * class assigns these properties, so the caller fills them.
 */
namespace Torretec.Common.FormBuilder.PageModels
{
    using System;
    using System.Collections.ObjectModel;

    using FreshMvvm;

    using Torretec.Common.FormBuilder.Models;

    using Rg.Plugins.Popup.Services;

    public class MissingFieldsPopupPageModel : FreshBasePageModel
    {
        public MissingFieldsPopupPageModel()
        {
        }

        private FormBuilder formBuilder;

        public FormBuilder FormBuilder
        {
            get
            {
                return formBuilder;
            }

            set
            {
                // object.Equals is used here, so assigning the same FormBuilder instance again
                // raises no notification.
                if (object.Equals(this.formBuilder, value))
                {
                    return;
                }

                this.formBuilder = value;
                this.RaisePropertyChanged("FormBuilder");
            }
        }

        ObservableCollection<TorretecControl> _items;

        public ObservableCollection<TorretecControl> Items
        {
            get
            {
                return _items;
            }

            set
            {
                // Comparing through the Items getter reads the same _items field. Only replacing
                // the collection notifies here; adding or removing items relies on
                // ObservableCollection's own CollectionChanged.
                if (object.Equals(this.Items, value))
                {
                    return;
                }

                _items = value;
                this.RaisePropertyChanged();
            }
        }

        TorretecControl _selectedItem;

        public TorretecControl SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                // Re-assigning the control that is already selected is ignored, so tapping it
                // again raises nothing.
                if (object.Equals(this._selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                this.RaisePropertyChanged();
            }
        }

        private string itemCountString;

        public string ItemCountString
        {
            get
            {
                return this.itemCountString;
            }

            set
            {
                // The comparison is ordinal, so a change of case alone, such as "3 items" to "3
                // Items", still notifies.
                if (string.Equals(this.itemCountString, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.itemCountString = value;
                this.RaisePropertyChanged("ItemCountString");
            }
        }
    }
}
