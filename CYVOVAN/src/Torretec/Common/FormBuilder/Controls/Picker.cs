/*
 * Extends the Xamarin.Forms picker with a bindable display path, a two-way Value and optional
 * self-hiding. Value and SelectedItem mirror each other: setting Value selects that item, and a
 * change of selection writes SelectedItem back into Value, so a binding on Value sees the user's
 * choice. Visibility is recomputed whenever CanHide or ItemsSource changes.
 */
using System.Collections;
using Xamarin.Forms;

namespace Torretec.Common.FormBuilder.Controls
{
    /// <summary>
    /// Picker whose items show the property named by ItemDisplayPath and whose Value follows the
    /// selected item. With CanHide it hides itself while it has no items.
    /// </summary>
    public class Picker : Xamarin.Forms.Picker
    {
        /// <summary>
        /// A null or empty path clears ItemDisplayBinding, so the items show as their ToString()
        /// text.
        /// </summary>
        public static readonly BindableProperty ItemDisplayPathProperty = BindableProperty.Create(nameof(ItemDisplayPath), typeof(string), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).ItemDisplayBinding = string.IsNullOrEmpty((string)n) ? null : new Binding((string)n));

        /// <summary>
        /// TwoWay by default, so the user's selection flows back to the bound model.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).SelectedItem = n);

        public static readonly BindableProperty CanHideProperty = BindableProperty.Create(nameof(CanHide), typeof(bool), typeof(Picker), false,
            propertyChanged: (b, o, n) => ((Picker)b).UpdateVisibility());

        public Picker()
        {
            SelectedIndexChanged += (s, e) => Value = SelectedItem;
        }

        public string ItemDisplayPath
        {
            get => (string)GetValue(ItemDisplayPathProperty);
            set => SetValue(ItemDisplayPathProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool CanHide
        {
            get => (bool)GetValue(CanHideProperty);
            set => SetValue(CanHideProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // ItemsSource has no change callback of its own here, so its changes are caught
            // through the general property notification.
            if (propertyName == ItemsSourceProperty.PropertyName)
                UpdateVisibility();
        }

        void UpdateVisibility()
        {
            // Without CanHide the picker is always visible. With CanHide it is visible only when
            // ItemsSource holds at least one item, so a null or empty list hides it.
            IsVisible = !CanHide || (ItemsSource != null && ItemsSource.Count > 0);
        }
    }
}
