/*
 * Presents a form-builder lookup field either as a drop-down picker or, when filtering is enabled,
 * as an entry that opens a search popup, and keeps the chosen item's id in step with the form
 * context. The constructor reads the TorretecControl description to pick the mode and binds
 * against the context it sets as BindingContext: in picker mode the MaterialPicker binds straight
 * to the control's binding property, while in filterable mode SelectedItemId carries the value.
 * Each change of SelectedItemId runs a callback that works out the display text, falling back to
 * the setup's asynchronous initial-value lookup. SelectedControlLookup turns a lookup's string Id
 * into the control's value type before storing it, and OpenImageCommand opens the wound-location
 * page.
 */
using DorveLor.Core.PageModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Formbuiler.CustomControls.Material;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UnusedMember.Global")]
    public partial class DynamicBindablePickerWithMap : ContentView, IDynamicBindablePicker
    {
        /// <summary>
        /// Holds the raw id of the selected item in filterable mode; the callback keeps
        /// SelectedDisplay matching it.
        /// </summary>
        public static BindableProperty SelectedItemIdProperty = BindableProperty.Create(nameof(SelectedItemId),
            typeof(object), typeof(DynamicBindablePickerWithMap), null, BindingMode.OneWay, propertyChanged: (c, o, n) =>
            {
                var control = (DynamicBindablePickerWithMap)c;
                // This is a reference comparison on boxed objects, so equal boxed ints or Guids
                // from different sources do not stop here.
                if (o == n) return;
                if (n == null)
                {
                    control.SelectedDisplay = null;
                    return;
                }
                // Lookup ids are strings, so the new value is matched through ToString(), for
                // example an int 42 matches the Id "42".
                var lookup = control.TorretecControl?.ControlLookups?.FirstOrDefault(z => z.Id == n.ToString());
                if (lookup != null)
                    control.SelectedDisplay = lookup.DisplayText;
                else
                {
                    // TorretecControl is dereferenced here without a null check, so the control
                    // must be set before a non-null value that is missing from ControlLookups
                    // reaches this property.
                    if (control.TorretecControl.LookupSetup?.GetInitialValue != null)
                        Task.Factory.StartNew(async () =>
                        {
                            // Runs off the UI thread; the text is applied on the main thread below
                            // because SelectedDisplay raises PropertyChanged for bound views.
                            var initial = await control.TorretecControl.LookupSetup?.GetInitialValue(null, n.ToString());
                            Device.BeginInvokeOnMainThread(() => control.SelectedDisplay = initial?.DisplayText);
                        });
                    else
                        control.SelectedDisplay = "";
                }

            });
        
        /// <summary>
        /// The form context, used as BindingContext and for reading ControlValues.
        /// </summary>
        private ITorretecFormBuilderContext MainContext;
        /// <summary>
        /// Keeps a reference to the XAML picker so code outside the constructor can reach it.
        /// </summary>
        public MaterialPicker _picker;
        private bool _filterable;

        public bool Filterable
        {
            get => _filterable;
            set
            {
                if (_filterable == value) return;
                _filterable = value;
                OnPropertyChanged();
            }
        }
        public DynamicBindablePickerWithMap(TorretecControl control, ITorretecFormBuilderContext context)
        {

            InitializeComponent();
            _picker = picker;
            TorretecControl = control;
            BindingContext = MainContext = context;

            // Without a LookupSetup the lookup count decides, so 12 lookups give a filterable
            // field and 10 do not; with a setup, an OnFilter handler or ShowFilter set to true
            // turns filtering on.
            Filterable =  control.LookupSetup == null 
                ? control.ControlLookups.Count > 10
                : (control.LookupSetup.OnFilter != null || (control.LookupSetup.ShowFilter.HasValue && control.LookupSetup.ShowFilter.Value));
            
            if (!Filterable)
            {
                // Picker mode shows the lookups already present on the control.
                _picker.ItemsSource = control.ControlLookups;
                if (control.ValueType == TorretecValueType.String)
                    picker.SetBinding(MaterialPicker.SelectedValueProperty, control.BindingProperty, BindingMode.TwoWay);
                // The picker's selected-value property is chosen by ValueType so the bound
                // property gets an int, a Guid or an untyped value.
                if (control.ValueType == TorretecValueType.Integer)
                    picker.SetBinding(MaterialPicker.SelectedIntValueProperty, control.BindingProperty, BindingMode.TwoWay);
                else if (control.ValueType == TorretecValueType.Guid)
                {
                    picker.SetBinding(MaterialPicker.SelectedGuidValueProperty, control.BindingProperty, BindingMode.TwoWay);
                }
                else
                    picker.SetBinding(MaterialPicker.SelectedValueProperty, control.BindingProperty, BindingMode.TwoWay);
                picker.SetBinding(MaterialPicker.ValidationMessageProperty,
                    control.ValidationMessageBindingProperty, BindingMode.OneWay);
            }
            else
            {
                // In filterable mode the view itself, not the picker, carries the value to and
                // from the binding property.
                this.SetBinding(SelectedItemIdProperty, control.BindingProperty, BindingMode.TwoWay);
                // An empty list is created so later lookups in SelectedItemId changes and
                // SelectedControlLookup have a list to search.
                if (TorretecControl.ControlLookups == null)
                    TorretecControl.ControlLookups = new List<ControlLookup>();
                txtPopupEntry.SetBinding(BaseMaterialContentView.ValidationMessageProperty,
                    control.ValidationMessageBindingProperty, BindingMode.OneWay);
                
            }
            // Visibility comes from the context's ControlVisibility indexer, keyed by this
            // control's BindingControlId.
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]", BindingMode.OneWay);
            _picker.Label = control.Text;
            txtPopupEntry.Label = control.Text;
            IsRequired = control.IsRequired.GetValueOrDefault();
        }
        private bool _popupOpen;

        public bool PopupOpen
        {
            get => _popupOpen;
            set
            {
                if (_popupOpen == value) return;
                _popupOpen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Focusing the entry clears its validation message and opens the search popup, which
        /// receives this view along with the control and context.
        /// </summary>
        private void TxtPopupEntry_Focused(object sender, EventArgs e)
        {

            txtPopupEntry.ValidationMessage = null;
            DynamicSearchPopup popup = new DynamicSearchPopup(TorretecControl, MainContext, this);
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushPopupAsync(popup);
                // Set only after PushPopupAsync finishes.
                PopupOpen = true;
            });
        }
        private string _selectedDisplay;

        public string SelectedDisplay
        {
            get => _selectedDisplay;
            set
            {
                if (string.Equals(_selectedDisplay, value, StringComparison.Ordinal)) return;
                _selectedDisplay = value;
                OnPropertyChanged();
            }
        }

        public ControlLookup SelectedControlLookup
        {
            get
            {
                // Both the null check and the match below read ControlValues by BindingControlId.
                if (MainContext.ControlValues[TorretecControl.BindingControlId] == null)
                    return null;
                // Returns null when the stored value matches no lookup Id.
                return TorretecControl.ControlLookups.FirstOrDefault(o =>
                    o.Id == MainContext.ControlValues[TorretecControl.BindingControlId]?.ToString());
            }
            set
            {
                // Compares against the lookup found from the context's current value, so
                // reselecting the same item does nothing.
                if (Equals(SelectedControlLookup, value)) return;
                object itemId = null;
                if (TorretecControl.ValueType == TorretecValueType.Integer)
                {
                    // An Id that does not parse, such as "abc", leaves itemId null, which clears
                    // the selection.
                    if (int.TryParse(value?.Id, out var newItemId))
                        itemId = newItemId;
                }
                else if (TorretecControl.ValueType == TorretecValueType.Guid)
                {
                    if (Guid.TryParse(value?.Id, out var newItemId))
                        itemId = newItemId;
                }
                else
                    itemId = value?.Id;

                // In filterable mode the two-way binding made in the constructor carries this id
                // on to the bound property.
                SelectedItemId = itemId;
                // Set directly as well, since the SelectedItemIdProperty callback only fills the
                // text when the id is found in ControlLookups or through the initial-value lookup.
                SelectedDisplay = value?.DisplayText;
                OnPropertyChanged();
            }
        }
        public object SelectedItemId
        {
            get
            {
                return GetValue(SelectedItemIdProperty);
            }
            set
            {

                if (Equals(SelectedItemId, value)) return;

                SetValue(SelectedItemIdProperty, value);
                OnPropertyChanged();
            }
        }

        private TorretecControl _TorretecControl;

        public TorretecControl TorretecControl
        {
            get => _TorretecControl;
            set
            {
                if (Equals(_TorretecControl, value)) return;
                _TorretecControl = value;
                // SelectedControlLookup is raised too because its getter reads from this control.
                OnPropertyChanged(nameof(SelectedControlLookup));
                OnPropertyChanged(nameof(TorretecControl));

            }
        }

        public static BindableProperty IsRequiredProperty = BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(DynamicBindablePickerWithMap), false, propertyChanged: isrequiredChanged);
        /// <summary>
        /// The callback does nothing; only the property value is used.
        /// </summary>
        private static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }
        public bool IsRequired
        {
            get
            {
                return (bool)GetValue(IsRequiredProperty);
            }
            set
            {
                if (IsRequired == value) return;
                SetValue(IsRequiredProperty, value);
                OnPropertyChanged();
            }
        }
        public Command OpenImageCommand => new Command(() =>
        {

            // Passes this view to the wound-location page model when the page is pushed.
            MainContext.CoreMethods.PushPageModel<WoundLocationPageModel>(this, true);
        });
    }
}
