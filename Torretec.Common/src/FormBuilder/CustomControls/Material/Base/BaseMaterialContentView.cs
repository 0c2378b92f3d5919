/*
 * Serves as the base for form-builder input views, holding label, hint, prefix, postfix and
 * validation settings as two-way bindable properties. Setting Identifier adds that key to the
 * Validations and DirtyControls dictionaries and binds ValidationMessage one-way to the
 * Validations entry for that key. Whenever ValidationMessage changes, TriggerTextColor repaints
 * TextColor and PlaceHolderColor on the main thread, red while a message is present. TestPattern
 * runs the current Pattern, MinLength and MaxLength through an IPatternValidator resolved lazily
 * from FreshTinyIoC. It then writes the validator's message back into ValidationMessage, so
 * validation results and colors both flow through that one property.
 */
using Acr.UserDialogs;
using Torretec.Common.Models.Interfaces;
using FreshTinyIoC;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace Torretec.Common.FormBuilder.CustomControls.Material.Base
{
    public class BaseMaterialContentView : ContentView
    {
        public View Control;

        /// <summary>
        /// Read once per instance at construction, so Application.Current must already exist and
        /// hold a TextColor resource, or the resource lookup fails before the view is built.
        /// </summary>
        Color _textColor = (Color)Application.Current.Resources["TextColor"];
        /// <summary>
        /// Plain CLR property rather than a bindable one; OnPropertyChanged still raises
        /// PropertyChanged, so bindings in derived views see the change.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                if (_textColor == value)
                    return;

                _textColor = value;
                OnPropertyChanged("TextColor");

            }
        }

        /// <summary>
        /// Left at the struct's default until TriggerTextColor first assigns either the LabelColor
        /// resource or red.
        /// </summary>
        Color _placeholderColor;
        public Color PlaceHolderColor
        {
            get
            {
                return _placeholderColor;
            }
            set
            {
                if (_placeholderColor == value)
                    return;

                _placeholderColor = value;
                OnPropertyChanged("PlaceHolderColor");
            }
        }

        #region - Property Things -
        #region - Editable Control -
        /// <summary>
        /// Any change, including one arriving through the binding that Identifier sets up, calls
        /// TriggerTextColor so the colors track the message.
        /// </summary>
        public static BindableProperty ValidationMessageProperty =
            BindableProperty.Create("ValidationMessage", typeof(string), typeof(BaseMaterialContentView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (a, e, i) =>
                {
                    var editable = (BaseMaterialContentView)a;
                    editable.TriggerTextColor();
                });
        public string ValidationMessage
        {
            get
            {
                return (string)GetValue(ValidationMessageProperty);
            }
            set
            {
                // Equal strings return early with no recolor or notification; null and empty are
                // different values here, so switching between them still recolors.
                if ((string)GetValue(ValidationMessageProperty) == value)
                    return;

                SetValue(ValidationMessageProperty, value);
                TriggerTextColor();
                OnPropertyChanged("ValidationMessage");
            }
        }

        /// <summary>
        /// TestPattern does not consult this flag, so a null value passes whether or not the
        /// control is required.
        /// </summary>
        public static BindableProperty IsRequiredProperty = BindableProperty.Create("IsRequired", typeof(bool), typeof(BaseMaterialContentView), false, defaultBindingMode: BindingMode.TwoWay);
        public bool IsRequired
        {
            get
            {
                return (bool)GetValue(IsRequiredProperty);
            }
            set
            {
                if (this.IsRequired == value)
                    return;

                SetValue(IsRequiredProperty, value);
                OnPropertyChanged("IsRequired");
            }
        }

        /// <summary>
        /// Has no CLR wrapper and is reachable only through GetValue, SetValue or bindings.
        /// </summary>
        public static BindableProperty IsDisabledProperty = BindableProperty.Create("IsDisabled", typeof(bool), typeof(BaseMaterialContentView), false, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Resources are read on the calling thread, but the assignments are queued to the main
        /// thread, so validation running elsewhere can call this. For example, the message
        /// "Required" gives red text and a red placeholder, while a null or empty message restores
        /// the TextColor and LabelColor resources.
        /// </summary>
        public void TriggerTextColor()
        {
            var labelColor = (Color)Application.Current.Resources["LabelColor"];
            var textColor = (Color)Application.Current.Resources["TextColor"];

            Device.BeginInvokeOnMainThread(() =>
            {
                if (!string.IsNullOrEmpty(this.ValidationMessage))
                {
                    this.TextColor = Color.Red;
                    this.PlaceHolderColor = Color.Red;
                }
                else
                {
                    this.TextColor = textColor;
                    this.PlaceHolderColor = labelColor;
                }
            });
        }

        public static BindableProperty LabelProperty = BindableProperty.Create("Label", typeof(string), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay);
        public string Label
        {
            get
            {
                return (string)GetValue(LabelProperty);
            }
            set
            {
                if ((string)GetValue(LabelProperty) == value)
                    return;

                SetValue(LabelProperty, value);
                OnPropertyChanged("Label");
            }
        }
        #endregion
                      
        /// <summary>
        /// The default dictionary is created once in this static initializer, so every instance
        /// that never assigns Validations shares the same dictionary and its keys.
        /// </summary>
        public static BindableProperty ValidationsProperty = BindableProperty.Create("Validations", typeof(ObservableDictionary<string, string>), typeof(BaseMaterialContentView), new ObservableDictionary<string, string>(), defaultBindingMode: BindingMode.TwoWay);
        public ObservableDictionary<string, string> Validations
        {
            get
            {
                return (ObservableDictionary<string, string>)GetValue(ValidationsProperty);
            }
            set
            {
                // Comparison is by reference, so assigning the same dictionary again does nothing
                // even if its contents changed.
                if (Validations == value)
                    return;

                SetValue(ValidationsProperty, value);
                OnPropertyChanged("Validations");
            }
        }

        /// <summary>
        /// Like Validations, the default dictionary is a single instance shared by every view that
        /// keeps the default.
        /// </summary>
        public static BindableProperty DirtyControlsProperty = BindableProperty.Create("DirtyControls", typeof(ObservableDictionary<string, bool>), typeof(BaseMaterialContentView), new ObservableDictionary<string, bool>(), defaultBindingMode: BindingMode.TwoWay);
        public ObservableDictionary<string, bool> DirtyControls
        {
            get
            {
                return (ObservableDictionary<string, bool>)GetValue(DirtyControlsProperty);
            }
            set
            {
                if (DirtyControls == value)
                    return;

                SetValue(DirtyControlsProperty, value);
                OnPropertyChanged("DirtyControls");
            }
        }

        public static BindableProperty PatternProperty = BindableProperty.Create("Pattern", typeof(string), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay);
        public string Pattern
        {
            get
            {
                return (string)GetValue(PatternProperty);
            }
            set
            {
                if ((string)GetValue(PatternProperty) == value)
                    return;

                SetValue(PatternProperty, value);
                OnPropertyChanged("Pattern");
            }
        }

        /// <summary>
        /// Passed unchanged to the validator in TestPattern, null included, together with
        /// MaxLength; this class checks no length itself.
        /// </summary>
        public static BindableProperty MinLengthProperty = BindableProperty.Create("MinLength", typeof(int?), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay);

        public int? MinLength
        {
            get
            {
                return (int?)GetValue(MinLengthProperty);
            }
            set
            {
                if ((int?)GetValue(MinLengthProperty) == value)
                    return;

                SetValue(MinLengthProperty, value);
                OnPropertyChanged("MinLength");
            }
        }

        public static BindableProperty MaxLengthProperty = BindableProperty.Create("MaxLength", typeof(int?), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay);

        public int? MaxLength
        {
            get
            {
                return (int?)GetValue(MaxLengthProperty);
            }
            set
            {
                if ((int?)GetValue(MaxLengthProperty) == value)
                    return;

                SetValue(MaxLengthProperty, value);
                OnPropertyChanged("MaxLength");
            }
        }

        /// <summary>
        /// Stored only; TestPattern writes the validator's own message, not this one or
        /// MaxValueMessage.
        /// </summary>
        public static BindableProperty MinValueMessageProperty = BindableProperty.Create("MinValueMessage", typeof(string), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay);
        public string MinValueMessage
        {
            get
            {
                return (string)GetValue(MinValueMessageProperty);
            }
            set
            {
                if ((string)GetValue(MinValueMessageProperty) == value)
                    return;

                SetValue(MinValueMessageProperty, value);
                OnPropertyChanged("MinValueMessage");
            }
        }

        public static BindableProperty MaxValueMessageProperty = BindableProperty.Create("MaxValueMessage", typeof(string), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay);
        public string MaxValueMessage
        {
            get
            {
                return (string)GetValue(MaxValueMessageProperty);
            }
            set
            {
                if ((string)GetValue(MaxValueMessageProperty) == value)
                    return;

                SetValue(MaxValueMessageProperty, value);
                OnPropertyChanged("MaxValueMessage");
            }
        }

        public static BindableProperty HintProperty = BindableProperty.Create("Hint", typeof(string), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay);
        public string Hint
        {
            get
            {
                return (string)GetValue(HintProperty);
            }
            set
            {
                if ((string)GetValue(HintProperty) == value)
                    return;

                SetValue(HintProperty, value);
                OnPropertyChanged("Hint");
            }
        }

        public static BindableProperty PrefixProperty = BindableProperty.Create("Prefix", typeof(string), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay);
        public string Prefix
        {
            get
            {
                return (string)GetValue(PrefixProperty);
            }
            set
            {
                if ((string)GetValue(PrefixProperty) == value)
                    return;

                SetValue(PrefixProperty, value);
                OnPropertyChanged("Prefix");
            }
        }

        /// <summary>
        /// Registered under the name "Postfix" even though the field is PostFixProperty, so
        /// bindings and styles must use "Postfix".
        /// </summary>
        public static BindableProperty PostFixProperty = BindableProperty.Create("Postfix", typeof(string), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay);
        public string Postfix
        {
            get
            {
                return (string)GetValue(PostFixProperty);
            }
            set
            {
                if ((string)GetValue(PostFixProperty) == value)
                    return;

                SetValue(PostFixProperty, value);
                OnPropertyChanged("Postfix");
            }
        }

        /// <summary>
        /// Adds the new identifier to whichever Validations and DirtyControls dictionaries are
        /// assigned at this moment, so those must be set before Identifier. A new validation entry
        /// starts null and a new dirty flag starts false, while existing keys keep their values.
        /// </summary>
        public static BindableProperty IdentifierProperty = BindableProperty.Create("Identifier", typeof(string), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (BindableObject bindable, object oldValue, object newValue) =>
        {
            var view = (BaseMaterialContentView)bindable;

            if (!view.Validations.ContainsKey((string)newValue))
                view.Validations.Add((string)newValue, null);

            if (!view.DirtyControls.ContainsKey((string)newValue))
                view.DirtyControls.Add((string)newValue, false);

            // The path resolves against BindingContext rather than this view's Validations
            // property. For example, Identifier "Email" shows whatever the binding context's
            // Validations["Email"] entry holds.
            view.SetBinding(ValidationMessageProperty, $"Validations[{newValue}]", BindingMode.OneWay);
        });

        public string Identifier
        {
            get
            {
                return (string)GetValue(IdentifierProperty);
            }
            set
            {
                if ((string)GetValue(IdentifierProperty) == value)
                    return;

                SetValue(IdentifierProperty, value);
                OnPropertyChanged("Identifier");
            }
        }

        bool _showValidations;
        public bool ShowValidations
        {
            get
            {
                return (bool)GetValue(ShowValidationsProperty);
            }
            set
            {
                if ((bool)GetValue(ShowValidationsProperty) == value)
                    return;

                SetValue(ShowValidationsProperty, value);
                OnPropertyChanged("ShowValidations");
            }
        }

        public static BindableProperty ShowValidationsProperty = BindableProperty.Create("ShowValidations", typeof(bool), typeof(BaseMaterialContentView), null, defaultBindingMode: BindingMode.TwoWay);
        #endregion

        /// <summary>
        /// Holds the cached validator, plus a flag that stops further container lookups after one
        /// failed resolve.
        /// </summary>
        IPatternValidator _patternValidator;
        bool validatorPresent = true;

        /// <summary>
        /// Resolves on first access and caches a success. Any exception from Resolve sets
        /// validatorPresent to false, so later reads return null without querying the container
        /// again.
        /// </summary>
        public IPatternValidator PatternValidator
        {
            get
            {
                if (_patternValidator != null)
                    return _patternValidator;

                if (!validatorPresent)
                    return null;

                try
                {
                    _patternValidator = FreshTinyIoCContainer.Current.Resolve<IPatternValidator>();
                }
                catch
                {
                    validatorPresent = false;
                }

                return _patternValidator;
            }
        }

        /// <summary>
        /// Returns true and leaves ValidationMessage untouched when no validator resolves or
        /// Pattern is null or empty. A null value counts as valid and clears the message. Otherwise
        /// the validator's result decides: a valid result clears the message, and an invalid one
        /// stores its Message, which turns the text red through the ValidationMessage callback.
        /// </summary>
        public bool TestPattern(object value)
        {
            if (this.PatternValidator == null)
                return true;

            if (!string.IsNullOrEmpty(this.Pattern))
            {
                if (value == null)
                {
                    this.ValidationMessage = null;
                    return true;
                }
                else
                {
                    // Length limits are handed through, not checked here, so the validator alone
                    // judges length and pattern.
                    var result = this.PatternValidator.TestPattern(this.Pattern, value, this.MinLength, this.MaxLength);

                    if (result.IsValid)
                    {
                        this.ValidationMessage = null;
                        return true;
                    }
                    else
                    {
                        this.ValidationMessage = result.Message;
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Uses the event-handler signature so it can be wired to a tap event; it shows Hint in an
        /// Acr.UserDialogs alert titled "More Information".
        /// </summary>
        public void Hint_Tapped(object sender, System.EventArgs e)
        {
            UserDialogs.Instance.Alert(Hint, "More Information");
        }
    }
}
