/*
 * Renders one form lookup field in one of two modes. The first is a picker bound directly to the
 * form value. The second is a popup entry whose focus handler opens a DynamicSearchPopup. The
 * constructor picks the mode, wires the value, validation and visibility bindings to the form
 * context, and captions both inner controls. In filter mode the bound value arrives through
 * SelectedItemId. Its change callback turns the id into SelectedDisplay, and MaterialLabel or
 * NonMaterialLabel exposes that text. SelectedControlLookup works the other way, turning a chosen
 * lookup into an id typed to match the control's ValueType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace Torretec.Common.Formbuiler.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicBindablePicker : ContentView, IDynamicBindablePicker
    {
        /// <summary>
        /// The same object becomes the BindingContext, and SelectedControlLookup reads
        /// ControlValues from it.
        /// </summary>
        ITorretecFormBuilderContext MainContext;
        /// <summary>
        /// Set in the constructor to the XAML-generated picker, so both names refer to the same
        /// control.
        /// </summary>
        public Torretec.Common.Formbuiler.CustomControls.Material.MaterialPicker _picker;

        /// <summary>
        /// Assigned once in the constructor and decides which of the two modes the constructor
        /// wires up.
        /// </summary>
        public bool Filterable
        {
            get { return filterable; }
            set
            {
                if (filterable == value)
                    return;

                filterable = value;
                OnPropertyChanged(nameof(Filterable));
            }
        }

        private bool filterable;
        /// <summary>
        /// Also notifies MaterialLabel and NonMaterialLabel, because both getters read this flag to
        /// decide which one carries SelectedDisplay.
        /// </summary>
        public bool DisplayNonMaterialLabel
        {
            get { return displayNonMaterialLabel; }
            set
            {
                if (displayNonMaterialLabel == value)
                    return;

                displayNonMaterialLabel = value;
                OnPropertyChanged(nameof(MaterialLabel));
                OnPropertyChanged(nameof(NonMaterialLabel));
                OnPropertyChanged(nameof(DisplayNonMaterialLabel));
            }
        }
        bool displayNonMaterialLabel;



        public DynamicBindablePicker(TorretecControl control, ITorretecFormBuilderContext context)
        {
            // Must run first so that picker and txtPopupEntry exist before they are read or bound
            // below.
            InitializeComponent();
            _picker = this.picker;
            this.TorretecControl = control;
            this.BindingContext = MainContext = context;

            // With no LookupSetup, 11 lookups make the control filterable and 10 do not. With a
            // setup the count is ignored, and only a non-null OnFilter or ShowFilter equal to true
            // turns filtering on.
            if (control.ControlLookups == null)
                control.ControlLookups = new List<ControlLookup>();

            //Determine wether this control will have it's own popup with filter functionality. 
            //This can be forced by the user setting the property in the dynamic control settings, or will be automatically determined if there are more than 10 items loaded for the control
            Filterable = (control.LookupSetup == null ? control.ControlLookups.Count > 10 : (control.LookupSetup.OnFilter != null  || (control.LookupSetup.ShowFilter != null && control.LookupSetup.ShowFilter.Value)));
            
            //If there is no filter loaded
            if (!Filterable)
            {
                // Picker mode: the lookups are handed over directly, and the form value binds to
                // the picker property that matches ValueType.
                _picker.ItemsSource = control.ControlLookups;
                // For String, IsStringValue is set and SelectedValueProperty is bound. The
                // following if/else then reaches its final else and binds SelectedValueProperty to
                // the same path again.
                if (control.ValueType == TorretecValueType.String)
                {
                    this.picker.IsStringValue = true;
                    this.picker.SetBinding(Torretec.Common.Formbuiler.CustomControls.Material.MaterialPicker.SelectedValueProperty, control.BindingProperty);
                }
                if (control.ValueType == TorretecValueType.Int )
                {
                    this.picker.SetBinding(Torretec.Common.Formbuiler.CustomControls.Material.MaterialPicker.SelectedIntValueProperty, control.BindingProperty);
                }
                else if (control.ValueType == TorretecValueType.Guid)
                {
                    this.picker.SetBinding(Torretec.Common.Formbuiler.CustomControls.Material.MaterialPicker.SelectedGuidValueProperty, control.BindingProperty);
                }
                else
                    this.picker.SetBinding(Torretec.Common.Formbuiler.CustomControls.Material.MaterialPicker.SelectedValueProperty, control.BindingProperty);

                // The validation text comes from a separate context path, not from the value
                // binding.
                this.picker.SetBinding(Torretec.Common.Formbuiler.CustomControls.Material.MaterialPicker.ValidationMessageProperty, control.ValidationMessageBindingProperty);

            }
            else
            {
                // Filter mode: the form value flows into SelectedItemId, whose change callback
                // fills in SelectedDisplay.
                this.SetBinding(SelectedItemIdProperty, control.BindingProperty);
                if (TorretecControl.ControlLookups == null) TorretecControl.ControlLookups = new List<ControlLookup>();

                if (control.DisableMaterialLabel == true)
                {
                    // Only an explicit true switches the label. False or null leaves the selected
                    // text on MaterialLabel.
                    DisplayNonMaterialLabel = true;
                }
                this.txtPopupEntry.SetBinding(Torretec.Common.FormBuilder.CustomControls.Material.Base.BaseMaterialContentView.ValidationMessageProperty, control.ValidationMessageBindingProperty);
                txtPopupEntry.Padding = 0;

            }


            // The path indexes ControlVisibility by the control id. For example, id "Status"
            // produces "ControlVisibility[Status]".
            this.SetBinding(VisualElement.IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]");
            
     
            // Both inner controls get the caption whichever mode is active, using the non-material
            // label only when DisableMaterialLabel is exactly true.
            if (control.DisableMaterialLabel == true)
            {
                _picker.NonMaterialLabel = control.Text;
                
            }
            else
                _picker.Label = control.Text;

            if (control.DisableMaterialLabel == true)
            {
                txtPopupEntry.NonMaterialLabel = control.Text;

            }
            else
                txtPopupEntry.Label = control.Text;

            // A null IsRequired counts as not required.
            IsRequired = control.IsRequired == true;
        }

        /// <summary>
        /// This class only ever sets it to true, after the popup has been pushed.
        /// </summary>
        public bool PopupOpen
        {
            get { return popupOpen; }
            set
            {
                if (popupOpen == value)
                    return;

                popupOpen = value;
                OnPropertyChanged(nameof(PopupOpen));
            }
        }
        private bool popupOpen;

        private void TxtPopupEntry_Focused(object sender, EventArgs e)
        {
            // Clears any shown validation message before the popup takes over input.
            txtPopupEntry.ValidationMessage = null;
            // The popup receives the control definition, the form context and this view.
            DynamicSearchPopup popup = new DynamicSearchPopup(this.TorretecControl, MainContext, this);

            // The push runs on the main thread, and PopupOpen flips only after the awaited push
            // completes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushPopupAsync(popup, true);
                PopupOpen = true;
            });
        }

        /// <summary>
        /// MaterialLabel and NonMaterialLabel are mutually exclusive. Exactly one returns
        /// SelectedDisplay, depending on DisplayNonMaterialLabel.
        /// </summary>
        public string MaterialLabel
        {
            get
            {
                if (!DisplayNonMaterialLabel)
                    return SelectedDisplay;
                else
                    return null;
            }
        }
        public string NonMaterialLabel
        {
            get
            {
                if (!DisplayNonMaterialLabel)
                    return null;
                else
                    return SelectedDisplay;
            }
        }

        public string SelectedDisplay
        {
            get { return selectedDisplay; }
            set
            {
                // Uses an ordinal comparison, so setting identical text raises no notifications.
                if (string.Equals(selectedDisplay, value, StringComparison.Ordinal))
                    return;

                selectedDisplay = value;
                OnPropertyChanged(nameof(MaterialLabel));
                OnPropertyChanged(nameof(NonMaterialLabel));
                OnPropertyChanged(nameof(SelectedDisplay));
            }
        }
        string selectedDisplay;



        public ControlLookup SelectedControlLookup
        {
            get
            {
                // Returns null when the context holds no entry for BindingControlId or the entry
                // is null.
                if (MainContext.ControlValues.ContainsKey(this.TorretecControl.BindingControlId) == false || MainContext.ControlValues[this.TorretecControl.BindingControlId] == null) return null;
                // Matches on the value's string form. For example, a stored int 5 selects the
                // lookup with Id "5".
                return TorretecControl.ControlLookups.FirstOrDefault(o => o.Id == MainContext.ControlValues[this.TorretecControl.BindingControlId]?.ToString());
            }
            set
            {
                if (Equals(SelectedControlLookup, value))
                    return;

                // Converts the lookup's string Id to ValueType. For Int, "42" becomes 42, while an
                // unparseable or null Id leaves the id null. Guid works the same way, and any
                // other type keeps the string.
                object tmpSelectedItemId = null;
                if (this.TorretecControl.ValueType == TorretecValueType.Int)
                {
                    if (int.TryParse(value?.Id, out int parsedInt)) tmpSelectedItemId = parsedInt;
                }
                else if (this.TorretecControl.ValueType == TorretecValueType.Guid)
                {
                    if (Guid.TryParse(value?.Id, out Guid parsedGuid)) tmpSelectedItemId = parsedGuid;
                }
                else
                    tmpSelectedItemId = value?.Id;

                // Setting SelectedItemId fires its change callback, which may set SelectedDisplay
                // too. The next line then sets the display directly from the chosen lookup.
                this.SelectedItemId = tmpSelectedItemId;
                this.SelectedDisplay = value?.DisplayText;

                OnPropertyChanged(nameof(SelectedControlLookup));
            }
        }

        /// <summary>
        /// On change, OnItemChanged is called first with the new id as a string, or null when
        /// cleared. A null id then clears the display. Otherwise the text is looked up in
        /// ControlLookups, and only when no match exists is it fetched through GetInitialValue.
        /// </summary>
        public static BindableProperty SelectedItemIdProperty = BindableProperty.Create(nameof(SelectedItemId), typeof(object), typeof(DynamicBindablePicker), null, BindingMode.TwoWay, null,
            (c, o, n) =>
            {
                DynamicBindablePicker control = (DynamicBindablePicker)c;
                if (o != n)
                {
                    if (control.TorretecControl.LookupSetup?.OnItemChanged != null)
                    {
                        control.TorretecControl.LookupSetup.OnItemChanged.Invoke(control, n?.ToString());
                    }
                    if (n == null)
                    {
                        control.SelectedDisplay = null;
                        return;
                    }
                    ControlLookup selectedControl = null;
                    if (control.TorretecControl?.ControlLookups != null)
                    {
                        selectedControl = control.TorretecControl.ControlLookups.FirstOrDefault(z => z.Id == n.ToString());
                        if (selectedControl != null)
                            control.SelectedDisplay = selectedControl.DisplayText;
                    }
                    if (selectedControl == null)
                    {
                        if (control.TorretecControl.LookupSetup?.GetInitialValue != null)
                        {
                            // The fetch is scheduled on the main thread, so the display is filled
                            // in after the callback returns.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                var item = await control.TorretecControl.LookupSetup?.GetInitialValue.Invoke(control, n.ToString());
                                // A null result clears the display text.
                                control.SelectedDisplay = item?.DisplayText;
                            });
                        }
                    }
                }
            });
        public object SelectedItemId
        {
            get
            {
                return GetValue(SelectedItemIdProperty);
            }
            set
            {
                // object.Equals compares boxed values by content, so re-setting an equal id is
                // ignored.
                if (object.Equals(SelectedItemId, value))
                    return;

                SetValue(SelectedItemIdProperty, value);

                OnPropertyChanged(nameof(SelectedItemId));
            }
        }

        /// <summary>
        /// Changing the definition notifies SelectedControlLookup, because that getter depends on
        /// the definition's BindingControlId and ControlLookups.
        /// </summary>
        public TorretecControl TorretecControl
        {
            get { return torretecControl; }
            set
            {
                if (object.Equals(this.torretecControl, value))
                    return;

                torretecControl = value;
                OnPropertyChanged(nameof(SelectedControlLookup));
                OnPropertyChanged(nameof(TorretecControl));
            }
        }
        TorretecControl torretecControl;

        /// <summary>
        /// Stores the required flag in a two-way bindable property that defaults to false.
        /// </summary>
        public static BindableProperty IsRequiredProperty = BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicBindablePicker), false, BindingMode.TwoWay, null, isrequiredChanged);

        private static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
        {
   
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set
            {
                if (IsRequired == value)
                    return;


                SetValue(IsRequiredProperty, value);
                OnPropertyChanged(nameof(IsRequired));

            }

        }


    }
}
