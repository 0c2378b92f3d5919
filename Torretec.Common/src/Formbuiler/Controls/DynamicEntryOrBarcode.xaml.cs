/*
 * Builds one form-builder text field from a TorretecControl description, with a barcode scan as
 * another way to fill it. The constructor copies the description's label, pattern, length and
 * value limits, hint, prefix and postfix onto the txtEntry material entry. It also binds the
 * entry's text, validation message and visibility to properties on the shared form context.
 * InitEntry, reached through IsDisabledChange, chooses the keyboard, binds the value and applies
 * read-only, so TorretecControl must be set before it runs. A scan result is written into the
 * entry's text and reaches the context through the two-way text binding.
 */
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.Pages;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicEntryOrBarcode : ContentView
    {
        /// <summary>
        /// The form context. It is also the BindingContext, so every binding path set here resolves
        /// against it.
        /// </summary>
        private ITorretecFormBuilderContext MainContext;
        /// <summary>
        /// Refers to the same entry as txtEntry once InitEntry has run, and is null before that.
        /// </summary>
        public CustomControls.Material.MaterialEntry txtEntryControl;

        ReadonlyControlLabel readonlyControlLabel;

        public DynamicEntryOrBarcode(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            MainContext = context;
            BindingContext = MainContext;

            TorretecControl = control;
            // Lets the form ask this field to run its validation without holding a reference to
            // the entry.
            TorretecControl.ValidationTriggered += (a, b) =>
            {
                txtEntry.TriggerValidationCheck();
            };

            if (control.IsDisabled == true)
            {
                txtEntry.IsEnabled = false;
            }

            // Must run even when the field is enabled, and after TorretecControl is set: InitEntry
            // reads it to pick the keyboard, bind the value and apply read-only.
            IsDisabledChange(control.IsDisabled.GetValueOrDefault());

            
            // Visibility comes from the context's ControlVisibility, indexed by BindingControlId,
            // so an id of A1 gives the path ControlVisibility[A1]. TwoWay means a visibility
            // change made here is written back to the context.
            this.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]", BindingMode.TwoWay);

            if (control.DisableMaterialLabel == true)
            {
                txtEntry.NonMaterialLabel = control.Text;
            }
            else
            {
                txtEntry.Label = control.Text;
            }
            // A null IsRequired counts as not required.
            this.IsRequired = control.IsRequired.GetValueOrDefault();
            txtEntry.SetBinding(Torretec.Common.FormBuilder.CustomControls.Material.Base.BaseMaterialContentView.ValidationMessageProperty, control.ValidationMessageBindingProperty, BindingMode.TwoWay);

            // An explicit pattern wins. Otherwise the Decimal and Int value types fall back to the
            // named Decimal and Numeric patterns, and any other type keeps the entry's default.
            if (!string.IsNullOrEmpty(control.Pattern))
            {
                this.txtEntry.Pattern = control.Pattern;
            }
            else if (control.ValueType == TorretecValueType.Decimal)
            {
                this.txtEntry.Pattern = "Decimal";
            }
            else if (control.ValueType == TorretecValueType.Int)
            {
                this.txtEntry.Pattern = "Numeric";
            }

            if (control.MaxLength != null)
                this.txtEntry.MaxLength = control.MaxLength;

            if (control.MinLength != null)
                this.txtEntry.MinLength = control.MinLength;

            if (control.Hint != null)
                this.txtEntry.Hint = control.Hint;

         
            if (control.MinValue != null)
            {
                // Limits go through ToString and double.TryParse, so a limit of 5 becomes 5.0. If
                // parsing fails, the limit stays unset but the message below is still applied.
                if (double.TryParse(control.MinValue.ToString(), out double minvalue))
                {
                    this.txtEntry.MinValue = minvalue;
                }
                if (control.MinValueMessage != null)
                    this.txtEntry.MinValueMessage = control.MinValueMessage;
            }
            if (control.MaxValue != null)
            {
                if (double.TryParse(control.MaxValue.ToString(), out double maxval))
                {
                    this.txtEntry.MaxValue = maxval;
                }
                if (control.MaxValueMessage != null)
                    this.txtEntry.MaxValueMessage = control.MaxValueMessage;
            }


            if (control.Prefix != null)
            {
                txtEntry.Prefix = control.Prefix;
            }
            if (control.Postfix != null)
            {
                txtEntry.Postfix = control.Postfix;
            }
        }
        void InitEntry()
        {
            if (txtEntry == null)
            {
                txtEntry = new CustomControls.Material.MaterialEntry();
            }
            txtEntryControl = txtEntry;

            txtEntry.KeyboardType = GetKeyBoard(TorretecControl);
            // TwoWay, so typing or a scan updates the context property named by BindingProperty.
            txtEntry.SetBinding(CustomControls.Material.MaterialEntry.TextProperty, TorretecControl.BindingProperty, BindingMode.TwoWay);
            // This only ever turns read-only on. A later call with IsReadonly false leaves an
            // earlier true in place.
            if (TorretecControl.IsReadonly == true)
            {
                txtEntryControl.IsReadOnly = true;
               
            }

           

        }
        Keyboard GetKeyBoard(TorretecControl control)
        {
            // For example, Int and Telephone both get the telephone keypad, Decimal gets the
            // numeric one, and any unlisted type gets plain text.
            switch (control.ValueType)
            {
                case TorretecValueType.Decimal:
                    return Keyboard.Numeric;
                case TorretecValueType.Email:
                    return Keyboard.Email;
                case TorretecValueType.Int:
                case TorretecValueType.Telephone:
                    return Keyboard.Telephone;
                default:
                    return Keyboard.Text;
            }


        }


        public TorretecControl TorretecControl
        {
            get => _torretecControl;
            set
            {
                // Skips the change notification when the same or an equal control is assigned
                // again.
                if (object.Equals(_torretecControl, value))
                    return;
                _torretecControl = value;
                OnPropertyChanged("TorretecControl");
            }
        }
        TorretecControl _torretecControl;
        /// <summary>
        /// The side effects run only when the value is assigned through this setter. A binding or a
        /// direct SetValue writes IsDisabledProperty without calling IsDisabledChange.
        /// </summary>
        public bool IsDisabled
        {
            get { return (bool)GetValue(IsDisabledProperty); }
            set
            {
                if (IsDisabled == value)
                    return;

                SetValue(IsDisabledProperty, value);
                // Runs InitEntry again, reapplying the keyboard, value binding, read-only and
                // enabled state.
                IsDisabledChange(value);
                OnPropertyChanged("IsDisabled");
            }
        }

        void IsDisabledChange(bool value)
        {
            // InitEntry runs first so the entry exists and is configured before its enabled state
            // is set.
            InitEntry();
            txtEntry.IsEnabled = !value;

            if (txtEntry == null)
            {

                InitEntry();

                ControlStack.Children.Clear();
                ControlStack.Children.Add(txtEntryControl);

            }

        }
        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set
            {
                if (IsRequired == value)
                    return;

                SetValue(IsRequiredProperty, value);
                OnPropertyChanged("IsRequired");
            }
        }
        public Command ScanCodeCommand
        {
            get
            {
                // Each read of the property returns a new Command, and each run opens a fresh
                // ScanBarCodePopup on the Rg.Plugins.Popup navigation stack.
                return new Command(async () =>
                {
                    var content =  new ScanBarCodePopup();
                    content.OnScanCompleted -= Popup_OnScanCompleted;

                    content.OnScanCompleted += Popup_OnScanCompleted;
                    await PopupNavigation.Instance.PushAsync(content);
                });
            }
        }

        private void Popup_OnScanCompleted(object sender, string e)
        {
            // An empty or null scan result leaves the current text unchanged.
            if (!string.IsNullOrEmpty(e))
            {
                txtEntry.Text = e;
            }
        }

        /// <summary>
        /// Both properties default to false and bind one-way by default.
        /// </summary>
        public static BindableProperty IsRequiredProperty = BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(DynamicEntryOrBarcode), false, defaultBindingMode: BindingMode.OneWay);
        public static BindableProperty IsDisabledProperty = BindableProperty.Create(nameof(IsDisabled), typeof(bool), typeof(DynamicEntryOrBarcode), false, defaultBindingMode: BindingMode.OneWay);
    }
}
