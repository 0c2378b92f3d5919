/*
 * Shows a text entry that, when focused, opens a searchable lookup popup and writes the chosen
 * item back through bindable properties. On focus it builds a DropSearchPageModel from
 * ItemsSource, which may be narrowed by FilteredValue. It starts an online search when
 * SearchEndpoint is set, and subscribes to the model's OnClose to store the pick. Storing the pick
 * sets SelectedValue and SelectedGuidValue, whose change callbacks look the id up in ItemsSource
 * and put its DisplayText into Text. When ItemsSource is replaced, a non-empty DisplayValue takes
 * the place of that lookup.
 */
using Torretec.Common.FormBuilder.Models;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System;
using Rg.Plugins.Popup.Services;
using OBRETOR;
using OBRETOR.Controls;
using OBRETOR.PageModels;

namespace GenericFormBuilder.Domain.Controls.CustomControls
{
    /// <summary>
    /// Derives from Entry so it shows as a text box; the change callbacks below set its Text from
    /// the selected item's DisplayText.
    /// </summary>
    public class EntryLookupBinding : Entry
    {
        public EntryLookupBinding()
        {
            
            // Every focus of the entry opens a new popup through the handler below.
            this.Focused += EntryLookupBinding_Focused;
        }


        /// <summary>
        /// Replaced on each focus; the previous popup instance is dropped.
        /// </summary>
        DropdownSearchPopup _popup;
        private void EntryLookupBinding_Focused(object sender, FocusEventArgs e)
        {

            _popup = new DropdownSearchPopup();



            // A null ItemsSource gives an empty list. When SearchOnFilteredValue is on, only items
            // whose ValueForVisible equals FilteredValue's string form are kept, and a null
            // FilteredValue keeps only items whose ValueForVisible is null. The preselected item
            // is the one whose Id equals SelectedValue, or null. The filter settings are copied
            // onto the model so that typed searches use them too.
            var a = new DropSearchPageModel((ItemsSource ?? new List<ControlLookup>()).Where(o =>
            {
                if (SearchOnFilteredValue)
                {
                    return (o.ValueForVisible == FilteredValue?.ToString());
                }

                return true;
            }).ToList(),
                ItemsSource?.FirstOrDefault(o => o.Id == SelectedValue)) { FilteredValue = FilteredValue, SearchEndpoint = SearchEndpoint, SearchOnFilteredValue = SearchOnFilteredValue };
            // With an endpoint, the model also fetches server results for an empty search text, so
            // the list fills before anything is typed; those results replace the local list once
            // they arrive.
            if (!string.IsNullOrEmpty(SearchEndpoint))
            {

                a.SearchOnline("", SearchEndpoint, SearchOnFilteredValue, FilteredValue);
            }

            // Runs when the model's SelectedLookup changes or Clear is used. A null pick clears
            // both selection values. Otherwise the item is added to ItemsSource if its Id is
            // missing, which must happen before SelectedValue is set so that the SelectedValue
            // callback can find the item and show its DisplayText.
            a.OnClose += async (object i, EventArgs o) =>
            {
                if (((DropSearchPageModel)i).SelectedLookup == null)
                {
                    SelectedValue = null;
                    SelectedGuidValue = null;
                }
                else
                {
                    // Adding mutates the list in place and raises no ItemsSource callback; only
                    // the null case assigns a new list.
                    if (ItemsSource == null)
                        ItemsSource = new List<ControlLookup>();
                    if (ItemsSource.FirstOrDefault(z => z.Id == ((DropSearchPageModel)i).SelectedLookup.Id) == null)
                    {
                        ItemsSource.Add(((DropSearchPageModel)i).SelectedLookup);
                    }

                    SelectedValue = ((DropSearchPageModel)i).SelectedLookup.Id;
                    Guid guid;
                    // SelectedGuidValue is set only when the Id parses as a Guid; an Id of "12"
                    // makes SelectedValue "12" and leaves SelectedGuidValue null.
                    if (Guid.TryParse(((DropSearchPageModel)i).SelectedLookup.Id, out guid))
                    {
                        SelectedGuidValue = guid;
                    }
                    else
                    {
                        SelectedGuidValue = null;
                    }
                }
                // Closes every popup on the stack, not only this one.
                await PopupNavigation.Instance.PopAllAsync();
            };

            _popup.BindingContext = a;
            // The push is queued on the UI thread, so it happens after this handler has returned.
            Device.BeginInvokeOnMainThread(async () =>
                    await PopupNavigation.Instance.PushAsync(_popup));

            // Drops focus right away, so the next tap raises Focused again and opens a fresh
            // popup.
            base.Unfocus();


        }


        /// <summary>
        /// Narrows the list by each item's ValueForVisible. It is also passed to the model for
        /// local filtering, and with SearchOnFilteredValue it becomes a path segment of the online
        /// search.
        /// </summary>
        public Guid? FilteredValue
        {
            get
            {
                return (Guid?)this.GetValue(FilteredValueProperty);
            }
            set
            {
                if (FilteredValue == value)
                    return;
                SetValue(FilteredValueProperty, value);
                OnPropertyChanged(nameof(FilteredValue));
            }
        }
        /// <summary>
        /// Text shown in place of the looked-up item, read only by OnItemsSourceChanged; an unset
        /// value reads as an empty string.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                if (this.GetValue(DisplayValueProperty) != null)
                {
                    return this.GetValue(DisplayValueProperty).ToString();
                }

                return "";
            }
            set
            {
                if (DisplayValue == value)
                    return;
                SetValue(DisplayValueProperty, value);
                OnPropertyChanged(nameof(DisplayValue));
            }
        }
        

        /// <summary>
        /// Base address for the online search; an empty value keeps all searching local.
        /// </summary>
        public string SearchEndpoint
        {
            get
            {
                if (this.GetValue(SearchEndPointProperty) != null)
                {
                    return this.GetValue(SearchEndPointProperty).ToString();
                }

                return "";
            }
            set
            {
                if (SearchEndpoint == value)
                    return;
                SetValue(SearchEndPointProperty, value);
                OnPropertyChanged(nameof(SearchEndpoint));
            }
        }

        /// <summary>
        /// When true, the focus handler narrows ItemsSource by FilteredValue and the online address
        /// gains a FilteredValue segment.
        /// </summary>
        public bool SearchOnFilteredValue
        {
            get
            {
                return (bool)this.GetValue(SearchOnFilteredValueProperty);
            }
            set
            {
                if (SearchOnFilteredValue == value)
                    return;
                SetValue(SearchOnFilteredValueProperty, value);
                OnPropertyChanged(nameof(SearchOnFilteredValue));
            }
        }

        /// <summary>
        /// The setter compares by reference, so adding to the same list raises no change callback.
        /// </summary>
        public List<ControlLookup> ItemsSource
        {
            get
            {
                return (List<ControlLookup>)this.GetValue(ItemsSourceProperty);
            }
            set
            {
                if (Equals(ItemsSource, value))
                    return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }
        /// <summary>
        /// Id of the selected item as text. It reads as an empty string when unset, so a read never
        /// returns null even after null is stored.
        /// </summary>
        public string SelectedValue
        {
            get
            {
                if (this.GetValue(SelectedValueProperty) != null)
                {
                    return this.GetValue(SelectedValueProperty).ToString();
                }

                return "";
            }
            set
            {
                if (SelectedValue == value)
                    return;
                SetValue(SelectedValueProperty, value);
                OnPropertyChanged(nameof(SelectedValue));
            }
        }
        /// <summary>
        /// Guid form of the selection, null whenever the selected Id is not a Guid.
        /// </summary>
        public Guid? SelectedGuidValue
        {
            get
            {
                if (this.GetValue(SelectedGuidValueProperty) != null)
                {
                    return (Guid)this.GetValue(SelectedGuidValueProperty);
                }

                return null;
            }
            set
            {
                if (SelectedGuidValue == value)
                    return;
                SetValue(SelectedGuidValueProperty, value);
                OnPropertyChanged(nameof(SelectedGuidValue));
            }
        }

        public string LookupBindingValue
        {
            get
            {
                if (this.GetValue(LookupBinding) != null)
                {
                    return this.GetValue(LookupBinding).ToString();
                }

                return "";
            }
            set
            {
                if (LookupBindingValue == value)
                    return;
                SetValue(LookupBinding, value);
                OnPropertyChanged(nameof(LookupBindingValue));
            }
        }


        /// <summary>
        /// Only ItemsSource, SelectedValue and SelectedGuidValue have change callbacks; the other
        /// properties just store their values.
        /// </summary>
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(List<ControlLookup>), typeof(EntryLookupBinding), null, BindingMode.OneWay, null, OnItemsSourceChanged);

        public static BindableProperty SelectedValueProperty = BindableProperty.Create<EntryLookupBinding, string>(
            o => o.SelectedValue, null, BindingMode.OneWay, propertyChanged: OnSelectedItemChanged);

        public static BindableProperty SelectedGuidValueProperty = BindableProperty.Create<EntryLookupBinding, Guid?>(
            o => o.SelectedGuidValue, null, BindingMode.OneWay, propertyChanged: OnSelectedGuidItemChanged);

        public static BindableProperty LookupBinding = BindableProperty.Create<EntryLookupBinding, string>(
            o => o.SelectedValue, null, BindingMode.OneWay);

        public static BindableProperty FilteredValueProperty = BindableProperty.Create<EntryLookupBinding, Guid?>(
            o => o.FilteredValue, null, BindingMode.OneWay);

        public static BindableProperty SearchEndPointProperty = BindableProperty.Create<EntryLookupBinding, string>(
            o => o.SearchEndpoint, null, BindingMode.OneWay);
        
        /// <summary>
        /// Defaults to false, which keeps the bool cast in its getter from failing on an unset
        /// value.
        /// </summary>
        public static BindableProperty SearchOnFilteredValueProperty = BindableProperty.Create<EntryLookupBinding, bool>(
            o => o.SearchOnFilteredValue, false);

        public static BindableProperty DisplayValueProperty = BindableProperty.Create<EntryLookupBinding, string>(
            o => o.DisplayValue, null, BindingMode.OneWay);

        /// <summary>
        /// Refreshes Text after a new list is assigned, but only when SelectedGuidValue is set. A
        /// non-empty DisplayValue wins; otherwise the item with the matching Id supplies
        /// DisplayText, and if none matches, Text is cleared. A null list or null Guid leaves Text
        /// as it is.
        /// </summary>
        static void OnItemsSourceChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var picker = bindable as EntryLookupBinding;

            if (picker.ItemsSource == null)
                return;
            if (picker.SelectedGuidValue != null)
            {
                if (!string.IsNullOrEmpty(picker.DisplayValue))
                {
                    picker.Text = picker.DisplayValue;
                    return;
                }
                else
                {
                    // Ids are compared with Guid.ToString(), the lowercase hyphenated form, so an
                    // Id stored in another Guid format does not match.
                    var selectedValue = picker.ItemsSource.FirstOrDefault(o => o.Id == picker.SelectedGuidValue.ToString());
                    if (selectedValue == null)
                        picker.Text = "";
                    else
                    {
                        picker.Text = selectedValue.DisplayText;
                    }
                }
            }
        }

        /// <summary>
        /// Sets Text from the item whose Id equals the new value; a null or empty value, a missing
        /// list or an unknown Id each clear Text.
        /// </summary>
        static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var picker = bindable as EntryLookupBinding;
            if (newvalue == null)
            {
                picker.Text = "";
            }
            else if (newvalue != null && string.IsNullOrEmpty(newvalue.ToString()))
            {
                picker.Text = "";
            }
            else
            {
                var selected = picker.ItemsSource?.FirstOrDefault(o => o.Id == newvalue.ToString());
                if (selected == null)
                    picker.Text = "";
                else
                    picker.Text =
                        selected.DisplayText;
            }
        }

        /// <summary>
        /// Same lookup for the Guid form, except that a null ItemsSource leaves Text untouched,
        /// while a null Guid clears it.
        /// </summary>
        static void OnSelectedGuidItemChanged(BindableObject bindable, Guid? oldvalue, Guid? newvalue)
        {
            var picker = bindable as EntryLookupBinding;

            if (picker.ItemsSource == null)
                return;
            if (newvalue == null)
            {
                picker.Text = "";
            }
            else
            {
                var selected = picker.ItemsSource.FirstOrDefault(o => o.Id == newvalue.ToString());
                if (selected == null)
                    picker.Text = "";
                else
                    picker.Text = selected.DisplayText;
            }
        }



    }


}
