/*
 * Extends Picker so it can be bound to a list of Lookup items, showing each DisplayText and
 * exposing the chosen Id as SelectedValue and its text as SelectedDisplay. Setting SelectedValue
 * or SelectedDisplay finds the matching Lookup and moves SelectedIndex. An index change then
 * writes SelectedValue and SelectedDisplay back. Items are matched by DisplayText when mapping an
 * index back to a Lookup, so among items with equal texts the first one is always chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Repository.Models;

using Xamarin.Forms;

namespace DorveLor.Core.Controls
{
    public class BindablePicker : Picker
    {
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<Lookup>), typeof(BindablePicker), null, BindingMode.OneWay, null, OnItemsSourceChanged);
        /// <summary>
        /// The default is Guid.Empty rather than null, and TwoWay lets a view-model binding receive
        /// the picked Id.
        /// </summary>
        public static BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(Guid?), typeof(BindablePicker), Guid.Empty, BindingMode.TwoWay, null, OnSelectedItemChanged);
        public static BindableProperty SelectedDisplayProperty = BindableProperty.Create(nameof(SelectedDisplay), typeof(string), typeof(BindablePicker), string.Empty, BindingMode.TwoWay, null, OnSelectedDisplayChanged);

        public BindablePicker() => SelectedIndexChanged += OnSelectedIndexChanged;

        public IEnumerable<Lookup> ItemsSource
        {
            get { return (IEnumerable<Lookup>)GetValue(ItemsSourceProperty); }
            set
            {
                if (Equals(ItemsSource, value))
                    return;

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public Guid? SelectedValue
        {
            get { return (Guid?)GetValue(SelectedValueProperty); }
            set
            {
                if (Equals(SelectedValue, value))
                    return;

                SetValue(SelectedValueProperty, value);
                OnPropertyChanged();
            }
        }

        public string SelectedDisplay
        {
            get { return (string)GetValue(SelectedDisplayProperty); }
            set
            {
                if (Equals(SelectedDisplay, value))
                    return;

                // The setter ignores the incoming value and stores the text of the item whose Id
                // equals SelectedValue, or null if none matches. For example, assigning "B" while
                // SelectedValue is A's Id stores "A". Bindings call SetValue directly, so they
                // skip this setter.
                var selectedItem = ItemsSource.FirstOrDefault(o => o.Id == SelectedValue);

                SetValue(SelectedDisplayProperty, selectedItem?.DisplayText);
                OnPropertyChanged();
            }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var picker = (bindable as BindablePicker);
            // Items is rebuilt in ItemsSource order, so an index in Items is also a position in
            // ItemsSource.
            picker.Items.Clear();

            var itemsource = newvalue as IEnumerable<Lookup>;

            if (newvalue != null)
            {
                foreach (Lookup obj in itemsource)
                {
                    picker.Items.Add(obj.DisplayText);
                }
            }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // An index of -1, meaning nothing is picked, clears SelectedValue.
            if (SelectedIndex < 0 || SelectedIndex > Items.Count - 1)
            {
                SelectedValue = null;
            }
            else
            {
                var selection = Items[SelectedIndex];
                // The Lookup is found by its displayed text, so duplicate texts resolve to the
                // first match.
                var selectedItem = ItemsSource.First(o => o.DisplayText == selection);

                var uniqueItem = ItemsSource.First(o => o.DisplayText == selectedItem.DisplayText);

                SelectedValue = uniqueItem.Id;
                // This leads to OnSelectedDisplayChanged setting the same index again. Because the
                // value is unchanged, no further change event follows.
                SelectedDisplay = uniqueItem.DisplayText;
            }
        }

        private static void OnSelectedDisplayChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var picker = bindable as BindablePicker;

            if (newvalue != null && picker.ItemsSource != null)
            {
                List<Lookup> itemsource = picker.ItemsSource.ToList();
                // FirstOrDefault returns the same instance held in the list, so IndexOf finds its
                // position.
                Lookup item = picker.ItemsSource.FirstOrDefault(o => o.DisplayText == (string)newvalue);
                if (item != null)
                    picker.SelectedIndex = itemsource.IndexOf(item);
                else
                    picker.SelectedIndex = -1;
            }
            else
                picker.SelectedIndex = -1;
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var picker = bindable as BindablePicker;

            if (newvalue != null && picker.ItemsSource != null)
            {
                List<Lookup> itemsource = picker.ItemsSource.ToList();
                // The boxed Guid? value is unboxed as Guid, which is allowed here because null was
                // ruled out above.
                Lookup item = picker.ItemsSource.FirstOrDefault(o => o.Id == (Guid)newvalue);
                if(item!=null)
                    picker.SelectedIndex = itemsource.IndexOf(item);
                else
                    picker.SelectedIndex = -1;
            }
            else
                picker.SelectedIndex = -1;
        }
    }
}
