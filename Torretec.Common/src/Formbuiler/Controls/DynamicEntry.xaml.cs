/*
 * Wraps the XAML-created MaterialEntry, txtEntry, as one single-line dynamic form field set up
 * from a TorretecControl definition against the shared form context. The constructor makes the
 * context the BindingContext and ties the definition's ValidationTriggered event to the entry's
 * validation check. Through IsDisabledChange and InitEntry it picks a keyboard from the value
 * type, binds the text and applies read-only. It then copies the label, N/A option, required flag,
 * pattern, length and numeric limits with their messages, hint, prefix and postfix, and binds
 * visibility and the validation message by path.
 */
using System;
using Torretec.Common.Formbuiler.CustomControls.Material;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Plugin.InputKit.Shared.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicEntry : ContentView
    {
        ITorretecFormBuilderContext MainContext { get; set; }
        /// <summary>
        /// Public handle on the same instance as txtEntry once InitEntry has run, so outside code
        /// can reach the entry directly.
        /// </summary>
        public MaterialEntry txtEntryControl;
        /// <summary>
        /// Builds a single-line input from one field definition. MainContext and TorretecControl are
        /// set before IsDisabledChange because InitEntry reads the definition for the keyboard, the
        /// text binding and the read-only state.
        /// </summary>
        public DynamicEntry(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            this.MainContext = context;
            BindingContext = MainContext;
            this.TorretecControl = control;
            this.TorretecControl.ValidationTriggered += (a, b) =>
              {
                  txtEntry.TriggerValidationCheck();
              };
            // Only an explicit true disables the entry here; null or false leaves its enabled
            // state untouched.
            if (control.IsDisabled == true)
            {
                txtEntry.IsEnabled = false;
            }
            // A null IsDisabled counts as false. This call runs InitEntry and leaves the
            // IsDisabled property at its default of false.
            IsDisabledChange(control.IsDisabled ?? false);
            // For a BindingControlId of "age" the visibility path becomes ControlVisibility[age]
            // on the context.
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]");

            if (control.DisableMaterialLabel == true)
            {
                this.txtEntry.NonMaterialLabel = control.Text;
            }
            else
            {
                this.txtEntry.Label = control.Text;
            }
            // N/A is switched on only for an explicit true; otherwise the entry keeps its own
            // default.
            if (control.AllowNA == true)
            {
                this.txtEntry.AllowNA = true;
            }
            this.IsRequired = control.IsRequired ?? false;
            txtEntry.SetBinding(BaseMaterialContentView.ValidationMessageProperty, control.ValidationMessageBindingProperty);
            // An explicit pattern wins. Without one, Decimal maps to the named pattern "Decimal",
            // Int to "Numeric", and any other value type gets no pattern.
            if (!string.IsNullOrEmpty(control.Pattern))
                this.txtEntry.Pattern = control.Pattern;
            else
            {
                if (control.ValueType == TorretecValueType.Decimal)
                    this.txtEntry.Pattern = "Decimal";
                else if (control.ValueType == TorretecValueType.Int)
                    this.txtEntry.Pattern = "Numeric";
            }
            if (control.MaxLength != null)
                this.txtEntry.MaxLength = control.MaxLength;
            if (control.MinLength != null)
                this.txtEntry.MinLength = control.MinLength;
            if (control.Hint != null)
                this.txtEntry.Hint = control.Hint;
            // The limit goes through ToString and double.TryParse with the current culture, so a
            // stored 5 becomes 5.0. A value that does not parse leaves MinValue unset, but its
            // message is still copied.
            if (control.MinValue != null)
            {
                if (double.TryParse(control.MinValue.ToString(), out double maxValue))
                {
                    txtEntry.MinValue = maxValue;
                }
                if (control.MinValueMessage != null)
                {
                    txtEntry.MinValueMessage = control.MinValueMessage;
                }
            }
            // Same conversion as the minimum: an unparsable limit is skipped while a non-null
            // message is still applied.
            if (control.MaxValue != null)
            {
                if (double.TryParse(control.MaxValue.ToString(), out double maxValue))
                {
                    txtEntry.MaxValue = maxValue;
                }
                if (control.MaxValueMessage != null)
                {
                    txtEntry.MaxValueMessage = control.MaxValueMessage;
                }
            }
            // Prefix and postfix are set only when the definition supplies them, so null keeps the
            // entry's defaults.
            if (control.Prefix != null)
            {
                this.txtEntry.Prefix = control.Prefix;
            }
            if (control.Postfix != null)
            {
                this.txtEntry.Postfix = control.Postfix;
            }
        }
        void InitEntry()
        {
            if (txtEntry == null)
            {
                txtEntry = new MaterialEntry();
            }
            txtEntryControl = txtEntry;
            // The keyboard, the text binding and the read-only state all come from TorretecControl,
            // so it must be set before this runs.
            txtEntry.KeyboardType = GetKeyBoard(this.TorretecControl);
            // The binding path is named by the definition and resolves against the form context
            // set as BindingContext.
            txtEntry.SetBinding(MaterialEntry.TextProperty, TorretecControl.BindingProperty);
            // Only an explicit true makes the entry read-only; the state is never reset to false
            // here.
            if (TorretecControl.IsReadonly == true)
            {
                this.txtEntryControl.IsReadOnly = true;
            }
        }
        /// <summary>
        /// Maps value types to keyboards: Int shares the telephone keyboard with Telephone, Decimal
        /// gets the numeric one, Email the email one, and every other type plain text.
        /// </summary>
        private Keyboard GetKeyBoard(TorretecControl control)
        {
            switch (control.ValueType)
            {
                case TorretecValueType.Decimal:
                    return Keyboard.Numeric;
                case TorretecValueType.Int:
                    return Keyboard.Telephone;
                case TorretecValueType.Telephone:
                    return Keyboard.Telephone;
                case TorretecValueType.Email:
                    return Keyboard.Email;
                default:
                    return Keyboard.Text;

            }
        }
        private TorretecControl _torretecControl;

        public TorretecControl TorretecControl
        {
            get => _torretecControl;
            set
            {
                // Re-assigning the same definition returns early without a change notification or
                // any rebinding.
                if (object.Equals(_torretecControl, value))
                {
                    return;
                }

                _torretecControl = value;
                OnPropertyChanged();
            }
        }
        public static BindableProperty IsDisabledProperty = BindableProperty.Create(
      nameof(IsDisabled),
      typeof(bool),
      typeof(DynamicEntry),
      false,
      BindingMode.TwoWay);
        /// <summary>
        /// Only direct assignments reach IsDisabledChange; bindings set the value through SetValue
        /// and bypass this setter.
        /// </summary>
        public bool IsDisabled
        {
            get { return (bool)GetValue(IsDisabledProperty); }
            set
            {
                if (IsDisabled == value) { return; }

                SetValue(IsDisabledProperty, value);
                IsDisabledChange(value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Re-applies the keyboard, text binding and read-only state from the current definition
        /// through InitEntry.
        /// </summary>
        void IsDisabledChange(bool value)
        {
            InitEntry();
            if (txtEntry == null)
            {
                InitEntry();
            }
        }
        public static BindableProperty IsRequiredProperty = BindableProperty.Create(
             nameof(IsRequired),
             typeof(bool),
             typeof(DynamicEntry),
             false,
             BindingMode.TwoWay);
        /// <summary>
        /// The constructor turns a null IsRequired in the definition into false; an unchanged value
        /// returns without notifying.
        /// </summary>
        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set
            {
                if (IsRequired == value) { return; }

                SetValue(IsRequiredProperty, value);
                OnPropertyChanged();
            }
        }

    
        /// <summary>
        /// Runs the entry's validation check now, as the form's own validation does.
        /// </summary>
        public System.Windows.Input.ICommand ValidateCommand => new Command(() => txtEntry.TriggerValidationCheck());
    }
}
