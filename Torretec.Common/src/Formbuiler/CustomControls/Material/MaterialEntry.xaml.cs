/*
 * Provides a Xamarin.Forms text entry built on a material base view, with bindable text, keyboard,
 * password, read-only and numeric min/max settings, and validates the text whenever it changes. A
 * change to Text runs the TextProperty callback, which raises TextChanged, keeps the N/A state in
 * step when AllowNA is set, and then runs the pattern check and, only if that passes, the min/max
 * check that writes ValidationMessage. IsNA and Text drive each other: setting IsNA writes "N/A"
 * or clears Text, and typing "N/A" sets IsNA. The focus handlers refresh the text color and can
 * hide the soft keyboard through a service resolved from the IoC container.
 */
using System;
using Acr.UserDialogs;
using FreshTinyIoC;
using Torretec.Interfaces;
using Plugin.InputKit.Shared.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialEntry : FormBuilder.CustomControls.Material.Base.BaseMaterialContentView
    {
        /// <summary>
        /// Runs for every Text change, including ones made by the IsNA setter, so the N/A sync and
        /// validation below always see the newest value.
        /// </summary>
        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(MaterialEntry), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (MaterialEntry) bindable;
                // TextChanged is raised before the N/A and validation steps, so handlers run
                // before ValidationMessage is updated.
                control.TextChanged?.Invoke(bindable, new TextChangedEventArgs((string) oldValue, (string) newValue));

                var validate = true;
                var parserControl = control;
                if (parserControl.AllowNA)
                {
                    if (newValue?.ToString() == "N/A")
                    {
                        // Text already equals "N/A" here, so the IsNA setter does not write Text
                        // again and this does not loop.
                        parserControl.IsNA = true;
                        parserControl.IsReadOnly = true;
                    }
                    else
                    {
                        // Clears the flag through the private property instead of IsNA, because
                        // the public setter would set Text to "" and wipe the value just typed.
                        parserControl._isNA = false;
                        parserControl.IsReadOnly = false;
                    }
                }

                // While N/A is set, pattern and range checks are skipped and any earlier message
                // is cleared.
                if (!parserControl.IsNA)
                {
                    // Range checks run only when there is no pattern or the pattern check passes,
                    // so a failed pattern is never replaced by a range message.
                    if (!string.IsNullOrEmpty(parserControl.Pattern)) validate = parserControl.TestPattern(newValue);

                    if (validate) parserControl.TestMinMaxValues(parserControl);
                }
                else
                    parserControl.ValidationMessage = null;
            });

        public static BindableProperty HideKeyboardProperty = BindableProperty.Create(nameof(HideKeyboard),
            typeof(bool),
            typeof(MaterialEntry), false, BindingMode.TwoWay);

        /// <summary>
        /// Declared with new so this class's MinValue and MaxValue read and write these properties,
        /// not the inherited ones.
        /// </summary>
        public new static BindableProperty MinValueProperty = BindableProperty.Create(
            nameof(MinValue),
            typeof(double?),
            typeof(FormBuilder.CustomControls.Material.Base.BaseMaterialContentView), null, BindingMode.OneWay);

        public static BindableProperty MaxValueProperty = BindableProperty.Create(
            nameof(MaxValue),
            typeof(double?),
            typeof(FormBuilder.CustomControls.Material.Base.BaseMaterialContentView), null, BindingMode.OneWay);

        public static BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword),
            typeof(bool),
            typeof(MaterialEntry), false, BindingMode.OneWay);

        public static BindableProperty KeyboardProperty = BindableProperty.Create(nameof(KeyboardType),
            typeof(Keyboard),
            typeof(MaterialEntry), Keyboard.Default, BindingMode.OneWay);

        public static BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly),
            typeof(bool),
            typeof(MaterialEntry), false, BindingMode.OneWay);

        public static BindableProperty NonMaterialLabelProperty = BindableProperty.Create(
            nameof(NonMaterialLabel),
            typeof(string), typeof(MaterialEntry), null, BindingMode.OneWay);

        /// <summary>
        /// Public handle to the XAML entry, assigned in the constructor after InitializeComponent
        /// creates it.
        /// </summary>
        public Entry txtEntryControl;

        public MaterialEntry()
        {
            InitializeComponent();
            txtEntryControl = txtEntry;
            // On devices whose OS major version is below 6, the inner entry gets a fixed height of
            // 60.
            if (DeviceInfo.Version.Major < 6) txtEntry.HeightRequest = 60;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            TriggerTextColor();
        }

        public event EventHandler<FocusEventArgs> FocusedCustom;

        public new double? MinValue
        {
            get => (double?) GetValue(MinValueProperty);
            set
            {
                // Equals on the boxed values treats two nulls as equal, so clearing an unset bound
                // causes no notification.
                if (Equals(MinValue, value)) return;
                SetValue(MinValueProperty, value);
                OnPropertyChanged();
            }
        }

        public new double? MaxValue
        {
            get => (double?) GetValue(MaxValueProperty);
            set
            {
                if (Equals(MaxValue, value)) return;
                SetValue(MaxValueProperty, value);
                OnPropertyChanged();
            }
        }

        private bool _allowNA;

        public bool AllowNA
        {
            get => _allowNA;
            set
            {
                if (_allowNA == value) return;
                _allowNA = value;
                OnPropertyChanged();
            }
        }

        private bool __isNA = false;
        
        /// <summary>
        /// Wraps the backing field and raises change notifications for both "IsNA" and this
        /// property's own name, so bindings to IsNA update even when the flag is cleared without
        /// the public setter.
        /// </summary>
        private bool _isNA
        {
            get => __isNA;
            set
            {
                if (__isNA == value) return;
                __isNA = value;
                OnPropertyChanged("IsNA");
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Setting true writes "N/A" into Text, and setting false writes "", so each change also
        /// goes through the TextProperty callback and its validation.
        /// </summary>
        public bool IsNA
        {
            get => _isNA;
            set
            {
                // This guard stops the loop when the Text callback sets IsNA back to the value it
                // already has.
                if (IsNA == value) return;
                _isNA = value;
                if (value)
                {
                    if (Text != "N/A")
                        Text = "N/A";
                }
                else
                {
                    Text = "";
                }
                
                OnPropertyChanged();
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Toggles N/A on tap whether or not AllowNA is set; without AllowNA, IsReadOnly is not
            // changed.
            IsNA = !IsNA;
        }

        /// <summary>
        /// Builds a message from the bounds that the parsed text breaks. For example, with MinValue
        /// 5 and MaxValue 10, text "3" gives "Minimum value is 5. " and "7" clears the message.
        /// Null or non-numeric text breaks no bound and also clears it.
        /// </summary>
        private void TestMinMaxValues(MaterialEntry control)
        {
            var result = "";
            if (control.MinValue != null || control.MaxValue != null)
            {
                double parsedValue;
                if (control.MinValue != null)
                    if (control.Text != null && double.TryParse(control.Text, out parsedValue))
                        if (parsedValue < control.MinValue)
                            result += string.IsNullOrEmpty(control.MinValueMessage)
                                ? $"Minimum value is {control.MinValue}. "
                                : control.MinValueMessage;
                if (control.MaxValue != null)
                    if (control.Text != null && double.TryParse(control.Text, out parsedValue))
                        if (parsedValue > control.MaxValue)
                            result += string.IsNullOrEmpty(control.MaxValueMessage)
                                ? $"Maximum value is {control.MaxValue}. "
                                : control.MaxValueMessage;
            }
            else
            {
                // With neither bound set, ValidationMessage is left as it was.
                return;
            }


            if (result == "")
            {
                control.ValidationMessage = null;
            }
            else
            {
                control.ValidationMessage = result;
            }
        }

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set
            {
                // Ordinal comparison means text that differs only in case still counts as a
                // change.
                if (string.Equals(Text, value, StringComparison.Ordinal)) return;
                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public bool HideKeyboard
        {
            get => (bool) GetValue(HideKeyboardProperty);
            set
            {
                if (HideKeyboard == value) return;
                SetValue(HideKeyboardProperty, value);
                OnPropertyChanged();
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public bool IsPassword
        {
            get => (bool) GetValue(IsPasswordProperty);
            set
            {
                if (IsPassword == value) return;
                SetValue(IsPasswordProperty, value);
                OnPropertyChanged();
            }
        }

        public Keyboard KeyboardType
        {
            get => (Keyboard) GetValue(KeyboardProperty);
            set
            {
                if (Equals(KeyboardType, value)) return;
                SetValue(KeyboardProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsReadOnly
        {
            get => (bool) GetValue(IsReadOnlyProperty);
            set
            {
                if (IsReadOnly == value) return;
                SetValue(IsReadOnlyProperty, value);
                OnPropertyChanged();
            }
        }

        public string NonMaterialLabel
        {
            get => (string) GetValue(NonMaterialLabelProperty);
            set
            {
                if (string.Equals(NonMaterialLabel, value, StringComparison.Ordinal)) return;
                SetValue(NonMaterialLabelProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs the same pattern-then-range checks as the Text callback on the current text without
        /// changing it. It skips only when both AllowNA and IsNA are set, and unlike the callback
        /// it does not clear the message in that case.
        /// </summary>
        public void TriggerValidationCheck()
        {
            if (AllowNA && IsNA) return;
            
            var validate = true;
            if (!string.IsNullOrEmpty(Pattern)) validate = TestPattern(Text);
            if (validate) TestMinMaxValues(this);
        }

        private void txtEntry_Focused(object sender, FocusEventArgs e)
        {
            TriggerTextColor();

            // After the color refresh, white text is replaced with the application's "TextColor"
            // resource while the field has focus.
            if (TextColor == Color.White)
                TextColor = (Color) Application.Current.Resources["TextColor"];

            // Subscribers are told of the focus before the HideKeyboard path can take it away.
            FocusedCustom?.Invoke(sender, e);

            if (HideKeyboard)
            {
                // The keyboard service is resolved from the container each time the entry gains
                // focus, and the entry is then unfocused so typing cannot start.
                FreshTinyIoCContainer.Current.Resolve<IKeyboardActions>().HideKeyboard();
                ((Entry) sender).Unfocus();
            }
        }

        private void txtEntry_Unfocused(object sender, FocusEventArgs e)
        {
            TriggerTextColor();
            // After the inner entry loses focus, the whole control is unfocused as well.
            Unfocus();
        }
    }
}
