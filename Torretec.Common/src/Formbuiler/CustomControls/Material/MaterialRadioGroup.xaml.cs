/*
 * Radio-button group control for a form builder. It turns an ItemsSource of ControlLookup entries
 * into InputKit radio buttons and holds one selection in four bindable properties: SelectedItem,
 * the string SelectedValue, SelectedGuidValue and SelectedIntValue. A change to SelectedItem
 * derives the three values from the item's Id. A change to any of the values looks up the item
 * with that Id and writes it back to SelectedItem, so one write can re-enter the other callbacks.
 * Clicks go through the same properties and then raise OnItemClick.
 */
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.FormBuilder.Models;
using Plugin.InputKit.Shared.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialRadioGroup : BaseMaterialContentView
    {
        /// <summary>
        /// Public handles to the XAML-named elements. They are null until the constructor assigns
        /// them after InitializeComponent.
        /// </summary>
        public RadioButtonGroupView txtEntryControl;
        public Label TextLabel;
        public StackLayout PublicStack;

        public MaterialRadioGroup()
        {
            InitializeComponent();
            // Named XAML elements exist only after InitializeComponent, so these assignments must
            // follow it.
            txtEntryControl = rgpGroup;
            TextLabel = txtLabel;
            PublicStack = MainStack;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A new binding context can change what the base text-colour logic sees, so it is
            // re-run here.
            TriggerTextColor();
        }
        /// <summary>
        /// The colour refresh and the notification in this setter run only when the CLR property is
        /// assigned; a binding writes TextProperty through SetValue and skips them.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                if (Equals(Text, value))
                    return;
                SetValue(TextProperty, value);

                TriggerTextColor();
                OnPropertyChanged();

            }
        }
        /// <summary>
        /// Passed with SelectedItemChange. Both values are cast from the SelectedItem property, so
        /// either may be null.
        /// </summary>
        public class SelectedItemChangedEventArgs : EventArgs
        {
            public SelectedItemChangedEventArgs(ControlLookup oldValue, ControlLookup newValue)
            {
                OldValue = oldValue;
                NewValue = newValue;
            }
            public ControlLookup NewValue { get; }
            public ControlLookup OldValue { get; }
        }

        /// <summary>
        /// Raised from OnSelectedItemChanged, with the control as sender, before the derived values
        /// are updated.
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChange;

        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MaterialRadioGroup), null, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Each value that differs from the last rebuilds every button through the ItemsSource
        /// callback.
        /// </summary>
        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set
            {
                if (Equals(ItemsSource, value))
                    return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The callback fires only when the property's value changes, so adding items to the same
        /// collection instance does not rebuild the buttons.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(MaterialRadioGroup), null, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldVal, newVal) => ((MaterialRadioGroup)bindable).OnItemsSourceChanged((IList)newVal));
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set
            {
                if (Equals(SelectedItem, value))
                    return;
                SetValue(SelectedItemProperty, value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The text, GUID and int handlers return early while ItemsSource is null, so a value bound
        /// before the list arrives is applied here. Passing null as the old value keeps their
        /// equality check from skipping it.
        /// </summary>
        void OnItemsSourceChanged(IList list)
        {
            BuildRadioButtons(list);
            string pendingValue = SelectedValue;
            // The Id match ignores case. With a pending "ABC" and items "abc" and "x", the item
            // "abc" is selected. A null from FirstOrDefault leaves nothing selected.
            if (pendingValue != null && (SelectedItem == null || ((ControlLookup)SelectedItem).Id.ToLower() != pendingValue.ToLower()) && list is IEnumerable<ControlLookup> items)
                SelectedItem = items.FirstOrDefault(p => p.Id.ToLower() == pendingValue.ToLower());
            if (SelectedGuidValue.HasValue)
                OnSelectedGuidItemChanged(this, null, SelectedGuidValue);
            if (SelectedIntValue.HasValue)
                OnSelectedIntItemChanged(this, null, SelectedIntValue);
        }
        /// <summary>
        /// Only List&lt;ControlLookup&gt; and ObservableCollection&lt;ControlLookup&gt; produce
        /// buttons. Any other IList, or null, leaves the group empty after the Clear below. An
        /// ObservableCollection is copied, so the buttons show its contents at this moment.
        /// </summary>
        void BuildRadioButtons(IList list)
        {
            List<ControlLookup> dataList = new List<ControlLookup>();
            List<ControlLookup> dataListy = list as List<ControlLookup>;
            if (dataListy != null)
                dataList = dataListy;
            if (list is ObservableCollection<ControlLookup> dataListz)
                dataList = dataListz.ToList();
            txtEntryControl.Children.Clear();

            foreach (var option in dataList)
            {
                // Each button keeps its ControlLookup in Value. The click handler sets exactly one
                // of SelectedGuidValue or SelectedItem, and the callbacks derive the rest.
                var radioButton = new Plugin.InputKit.Shared.Controls.RadioButton()
                {
                    Value = option,
                    Text = option.DisplayText,
                    TextFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = ItemTextColor,
                    ClickCommand = new Command(() =>
                    {
                        // A GUID Id takes the GUID path, whose callback finds this item by Id and
                        // assigns SelectedItem. Every other Id assigns SelectedItem directly.
                        if (Guid.TryParse(option.Id, out Guid optionGuid))
                            SelectedGuidValue = optionGuid;
                        else
                            SelectedItem = option;
                        OnItemClick?.Invoke(this, null);
                    })
                };
                // TextColor is bound to ItemTextColor on this control, so changing ItemTextColor
                // recolours every button at once.
                radioButton.SetBinding(Plugin.InputKit.Shared.Controls.RadioButton.TextColorProperty, nameof(ItemTextColor), BindingMode.TwoWay);
                // The binding path must resolve against the control itself, not an inherited
                // context, so BindingContext is set explicitly.
                radioButton.BindingContext = this;
                txtEntryControl.Children.Add(radioButton);
            }
        }
        /// <summary>
        /// Raised with null event args after a click has updated the selection.
        /// </summary>
        public event EventHandler OnItemClick;

        /// <summary>
        /// Declared as object, but the change handler casts both old and new values to
        /// ControlLookup.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(MaterialRadioGroup), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) =>
        {
            ((MaterialRadioGroup)bindable).OnSelectedItemChanged(bindable, oldVal, newVal);
        });


        void OnSelectedItemChanged(BindableObject bindable, object oldVal, object obj)
        {
            // Exceptions raised while invoking SelectedItemChange are swallowed, including those
            // from subscribers, so the syncing below still runs.
            try
            {
                SelectedItemChange?.Invoke(bindable, new SelectedItemChangedEventArgs((ControlLookup)oldVal, (ControlLookup)obj));
            }
            catch
            {
            }
            ValidationMessage = null;
            // Passes the same object to the InputKit group view so its own selection follows this
            // control's.
            txtEntryControl.SelectedItem = obj;
            // GUID is tried before int. An Id that parses as neither clears SelectedGuidValue and
            // SelectedIntValue, and SelectedValue takes the Id.
            Guid SelectedGuidValueTemp;
            // Example: Id "ABCDEF00-0000-0000-0000-000000000001" parses as a GUID. SelectedValue
            // becomes its lowercase ToString() form, which the SelectedValue callback still
            // matches because it compares case-insensitively.
            if (obj != null && Guid.TryParse(((ControlLookup)obj).Id, out SelectedGuidValueTemp))
            {
                SelectedGuidValue = SelectedGuidValueTemp;
                SelectedValue = SelectedGuidValueTemp.ToString();
            }
            else
            {
                SelectedGuidValue = null;

                int SelectedIntValueTemp;
                // Example: Id "7" is not a GUID, so SelectedGuidValue is cleared, then
                // SelectedIntValue becomes 7 and SelectedValue becomes "7".
                if (obj != null && int.TryParse(((ControlLookup)obj).Id, out SelectedIntValueTemp))
                {
                    SelectedIntValue = SelectedIntValueTemp;
                    SelectedValue = SelectedIntValueTemp.ToString();
                }
                else
                {
                    SelectedIntValue = null;
                    SelectedValue = obj != null ? ((ControlLookup)obj).Id : null;
                }
            }
        }

        /// <summary>
        /// As with Text, the extra setter work runs only on CLR assignment, not on binding updates.
        /// </summary>
        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set
            {
                if (Equals(SelectedValue, value))
                    return;
                SetValue(SelectedValueProperty, value);

                TriggerTextColor();
                OnPropertyChanged();

            }
        }
        public static BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(string), typeof(MaterialRadioGroup), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {

            MaterialRadioGroup MRSG = bindable as MaterialRadioGroup;

            // A value set before ItemsSource exists stays stored and is matched later in
            // OnItemsSourceChanged.
            if (MRSG.ItemsSource == null)
                return;

            if (newValue == null)
            {
                // A null string clears the selection only when neither the int nor the GUID value
                // still holds one.
                if (!MRSG.SelectedIntValue.HasValue)
                    if (!MRSG.SelectedGuidValue.HasValue)
                        MRSG.SelectedItem = null;
                return;
            }
            // Matching is case-insensitive, so "abc" against a selected Id "ABC" counts as already
            // selected and nothing changes.
            if (MRSG.SelectedItem == null || ((ControlLookup)MRSG.SelectedItem).Id.ToLower() != newValue.ToString().ToLower())
            {
                // Only these two collection types are searched. For any other IList the selection
                // stays as it is. No match sets SelectedItem to null.
                if (MRSG.ItemsSource is List<ControlLookup> DATA)
                {
                    MRSG.SelectedItem = DATA.FirstOrDefault(p => p.Id.ToLower() == newValue.ToString().ToLower());
                    return;

                }
                if (MRSG.ItemsSource is ObservableCollection<ControlLookup> Datax)
                {
                    MRSG.SelectedItem = Datax.FirstOrDefault(p => p.Id.ToLower() == newValue.ToString().ToLower());
                }



            }
        }
            );

        public Guid? SelectedGuidValue
        {
            // Reads the stored value, returning null when nothing is stored.
            get { return GetValue(SelectedGuidValueProperty) == null ? null : (Guid?)GetValue(SelectedGuidValueProperty); }
            set
            {
                if (Equals(SelectedGuidValue, value))
                    return;
                SetValue(SelectedGuidValueProperty, value);
                OnPropertyChanged();
            }
        }
        public static BindableProperty SelectedGuidValueProperty = BindableProperty.Create(nameof(SelectedGuidValue), typeof(Guid?), typeof(MaterialRadioGroup), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedGuidItemChanged);

        /// <summary>
        /// Also called directly from OnItemsSourceChanged to apply a GUID bound before the list
        /// arrived.
        /// </summary>
        private static void OnSelectedGuidItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MaterialRadioGroup MRSG = bindable as MaterialRadioGroup;

            if (MRSG.ItemsSource == null)
                return;

            // With object operands this compares references, so two equal GUIDs boxed apart still
            // pass.
            if (oldValue == newValue)
                return;

            if (newValue == null)
            {
                // A cleared GUID clears the selection only when no int value is set.
                if (!MRSG.SelectedIntValue.HasValue)
                    MRSG.SelectedItem = null;
                return;
            }
            // Guid.ToString() is lowercase, so both sides are lowercased: Id "ABCDEF00-…" matches
            // the GUID's "abcdef00-…" form.
            if (MRSG.SelectedItem == null || ((ControlLookup)MRSG.SelectedItem).Id.ToLower() != newValue.ToString().ToLower())
            {
                if (MRSG.ItemsSource is List<ControlLookup> DATA)
                {
                    MRSG.SelectedItem = DATA.FirstOrDefault(p => p.Id.ToLower() == newValue.ToString().ToLower());
                    return;

                }
                if (MRSG.ItemsSource is ObservableCollection<ControlLookup> Datax)
                {
                    MRSG.SelectedItem = Datax.FirstOrDefault(p => p.Id.ToLower() == newValue.ToString().ToLower());
                }



            }

        }
        /// <summary>
        /// Kept in step with SelectedItem whenever the selected Id parses as an int.
        /// </summary>
        public int? SelectedIntValue
        {
            get { return GetValue(SelectedIntValueProperty) == null ? null : (int?)GetValue(SelectedIntValueProperty); }
            set
            {
                if (Equals(SelectedIntValue, value))
                    return;
                SetValue(SelectedIntValueProperty, value);
                OnPropertyChanged();
            }
        }
        public static BindableProperty SelectedIntValueProperty = BindableProperty.Create(nameof(SelectedIntValue), typeof(int?), typeof(MaterialRadioGroup), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedIntItemChanged);

        /// <summary>
        /// Also called directly from OnItemsSourceChanged to apply an int bound before the list
        /// arrived.
        /// </summary>
        private static void OnSelectedIntItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MaterialRadioGroup MRSG = bindable as MaterialRadioGroup;

            if (MRSG.ItemsSource == null)
                return;

            if (oldValue == newValue)
                return;

            if (newValue == null)
            {
                // A null int clears the selection unless a GUID is set or the selected item no
                // longer carries the old int.
                if (!MRSG.SelectedGuidValue.HasValue && (MRSG.SelectedItem == null || ((ControlLookup)MRSG.SelectedItem).Id == oldValue?.ToString()))
                    MRSG.SelectedItem = null;
                return;
            }
            // Unlike the GUID and string paths, this comparison is exact and case-sensitive. An
            // int 7 matches only Id "7", not "07".
            if (MRSG.SelectedItem == null || ((ControlLookup)MRSG.SelectedItem).Id != newValue.ToString())
            {
                // This accepts any IEnumerable<ControlLookup>, wider than the List and
                // ObservableCollection checks in the other callbacks.
                if (MRSG.ItemsSource is IEnumerable<ControlLookup> data)
                {
                    ControlLookup dd = data.FirstOrDefault(o => o.Id == newValue.ToString());

                    MRSG.SelectedItem = dd;
                }

            }

        }


        /// <summary>
        /// Focus clears any validation message and recomputes the colour. A resulting white
        /// TextColor is replaced with the app's "TextColor" resource. The resource indexer throws
        /// if that key is missing.
        /// </summary>
        private void txtEntry_Focused(object sender, FocusEventArgs e)
        {

            ValidationMessage = null;
            TriggerTextColor();
            if (TextColor == Color.White)
            {
                TextColor = (Color)Application.Current.Resources["TextColor"];
            }


        }

        private void txtEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // Blur re-runs the same colour logic so the colour matches the new focus state.
            TriggerTextColor();
        }

        public Color ItemTextColor
        {
            get => (Color)GetValue(ItemTextColorProperty);
            set
            {
                if (ItemTextColor == value)
                    return;
                SetValue(ItemTextColorProperty, value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The default is read from the "LightTextColor" resource when this static field first
        /// initialises. Application.Current and that resource must exist before the control type is
        /// first used.
        /// </summary>
        public static BindableProperty ItemTextColorProperty = BindableProperty.Create(nameof(ItemTextColor), typeof(Color), typeof(MaterialRadioGroup), (Color)Xamarin.Forms.Application.Current.Resources["LightTextColor"], defaultBindingMode: BindingMode.TwoWay);

    }
}
