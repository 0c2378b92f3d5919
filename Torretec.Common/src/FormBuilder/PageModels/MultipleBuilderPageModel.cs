/*
 * Base page model for a list screen of ListItemDisplay entries. LoadItems and ShowActions do
 * nothing in this class, and overrides supply the loading and the reaction to a selection.
 * Assigning a non-null SelectedItem calls ShowActions. Setting ItemName derives the page title and
 * the empty-list, hint and add-button captions in one step.
 */
namespace Torretec.Common.FormBuilder.PageModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    using Acr.UserDialogs;

    using FreshMvvm;

    using Torretec.Common.FormBuilder.Models;
    using Torretec.Common.MessagingCenterMessages;
    using Torretec.Common.Models;

    using Xamarin.Forms;

    public class MultipleBuilderPageModel : FreshBasePageModel
    {
        /// <summary>
        /// The base version has nothing to load and reports true, completing synchronously because
        /// it never awaits.
        /// </summary>
        public virtual async Task<bool> LoadItems()
        {
            return true;
        }

        /// <summary>
        /// async void, so callers, including the SelectedItem setter, cannot await it, and its
        /// exceptions are not returned to them.
        /// </summary>
        public virtual async void ShowActions(ListItemDisplay item)
        {
        }

        ObservableCollection<ListItemDisplay> _items;

        public ObservableCollection<ListItemDisplay> Items
        {
            get
            {
                return _items;
            }

            set
            {
                if (object.Equals(this.Items, value))
                {
                    return;
                }

                _items = value;
                this.RaisePropertyChanged();
            }
        }


        ListItemDisplay _selectedItem;

        public ListItemDisplay SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                // Unlike the other setters, this uses reference equality, so a distinct but equal
                // item still replaces the selection and notifies.
                if (!object.ReferenceEquals(this._selectedItem, value))
                {
                    _selectedItem = value;
                    this.RaisePropertyChanged();
                }

                // This runs on every non-null assignment, even when the same item is set again, so
                // re-selecting the current item shows its actions again. Assigning null clears the
                // selection without calling ShowActions.
                if (_selectedItem != null)
                {
                    this.ShowActions(value);
                }
            }
        }

        private bool _noItems;

        public bool NoItems
        {
            get
            {
                return this._noItems;
            }

            set
            {
                // Only a real change notifies, so setting NoItems to its current value refreshes
                // nothing.
                if (this._noItems == value)
                {
                    return;
                }

                this._noItems = value;
                this.RaisePropertyChanged("NoItems");
            }
        }

        private string _itemName;

        public string ItemName
        {
            get
            {
                return this._itemName;
            }

            set
            {
                if (string.Equals(this._itemName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._itemName = value;
                // Each derived caption goes through its own setter and raises its own notification
                // before ItemName's. For example, "Sites" gives "No Sites have been added", "Click
                // on add new Sites to add an item" and "Add new Sites". A null value gives a null
                // title and "No  have been added" with a double space.
                this.PageTitle = value;
                this.NoItemsText = $"No {value} have been added";
                this.NoItemsTextDetail = $"Click on add new {value} to add an item";
                this.AddItemText = $"Add new {value}";
                this.RaisePropertyChanged("ItemName");
            }
        }

        private string _PageTitle;

        public string PageTitle
        {
            get
            {
                return this._PageTitle;
            }

            set
            {
                if (string.Equals(this._PageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._PageTitle = value;
                this.RaisePropertyChanged("PageTitle");
            }
        }

        private string _NoItemsText;

        public string NoItemsText
        {
            get
            {
                return this._NoItemsText;
            }

            set
            {
                if (string.Equals(this._NoItemsText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._NoItemsText = value;
                this.RaisePropertyChanged("NoItemsText");
            }
        }

        private string _NoItemsTextDetail;

        public string NoItemsTextDetail
        {
            get
            {
                return this._NoItemsTextDetail;
            }

            set
            {
                if (string.Equals(this._NoItemsTextDetail, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._NoItemsTextDetail = value;
                this.RaisePropertyChanged("NoItemsTextDetail");
            }
        }

        private string _AddItemText;

        public string AddItemText
        {
            get
            {
                return this._AddItemText;
            }

            set
            {
                if (string.Equals(this._AddItemText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._AddItemText = value;
                this.RaisePropertyChanged("AddItemText");
            }
        }
    }
}
