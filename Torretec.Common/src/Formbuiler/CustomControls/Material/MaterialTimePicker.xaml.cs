/*
 * Wraps a Telerik RadDateTimePicker, declared in the XAML as radDatePicker, in a material-styled
 * content view with bindable properties for the selected date, the highlighted date, the allowed
 * range, an icon color and the visibility of a "set current time" button. The static
 * property-changed callbacks copy new values into the wrapped picker through the RadDatePicker
 * field, which the constructor fills after InitializeComponent. Focus changes and the Date setter
 * call the base class's TriggerTextColor. Two commands set the picker to the current time or clear
 * it, then raise DateSet or DateCleared.
 */
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Input;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialTimePicker : BaseMaterialContentView
    {

        #region PROPERTIES

        public static BindableProperty IconColorProperty = BindableProperty.Create(
            "IconColor",
            typeof(Color),
            typeof(MaterialTimePicker),
            null,
            BindingMode.OneWay);
        /// <summary>
        /// A new value, including null, clears the base class's ValidationMessage, so a pending
        /// error disappears as soon as the user picks or clears a date.
        /// </summary>
        public static BindableProperty DateProperty = BindableProperty.Create(
            "Date",
            typeof(DateTime?),
            typeof(MaterialTimePicker),
            default(DateTime?),
            BindingMode.TwoWay,
            propertyChanged: (a, e, o) =>
            {
                (a as MaterialTimePicker).ValidationMessage = null;
            });
        /// <summary>
        /// DateTime.Now is read once when this static field is initialized, so every instance that
        /// keeps the default shares that moment rather than its own creation time.
        /// </summary>
        public static BindableProperty DefaultDisplayDateProperty = BindableProperty.Create(
            "DefaultDisplayDate",
            typeof(DateTime?),
            typeof(MaterialTimePicker),
            DateTime.Now,
            BindingMode.TwoWay,
            propertyChanged: (a, e, o) =>
                    ((MaterialTimePicker)a).RadDatePicker.DefaultHighlightedDate = (DateTime)o);
        public static BindableProperty MinDateProperty = BindableProperty.Create(
            "MinDate",
            typeof(DateTime?),
            typeof(MaterialTimePicker),
            new DateTime(1900, 1, 1),
            BindingMode.TwoWay,
            propertyChanged: (a, e, o) =>
                    ((MaterialTimePicker)a).RadDatePicker.MinimumDate = (DateTime)o);
        /// <summary>
        /// Like the display default, Now plus five years is fixed at type initialization.
        /// </summary>
        public static BindableProperty MaxDateProperty = BindableProperty.Create(
            "MaxDate",
            typeof(DateTime?),
            typeof(MaterialTimePicker),
            DateTime.Now.AddYears(5),
            BindingMode.TwoWay,
            propertyChanged: (a, e, o) =>
                    ((MaterialTimePicker)a).RadDatePicker.MaximumDate = (DateTime)o);
        /// <summary>
        /// The visibility change is queued on the main thread, so it takes effect after the
        /// callback returns; a null value hides the button the same way false does.
        /// </summary>
        public static BindableProperty ShowSetCurrentTimeButtonProperty = BindableProperty.Create(
            "ShowSetCurrentTimeButton",
            typeof(bool?),
            typeof(MaterialTimePicker),
            default(bool?),
            BindingMode.OneWay,
            propertyChanged: (a, e, o) => Device.BeginInvokeOnMainThread(() =>
                                            {
                                                if (o != null)
                                                {
                                                    ((MaterialTimePicker)a).setCurrentTimeContainer.IsVisible = (bool)o;
                                                }
                                                else
                                                {
                                                    ((MaterialTimePicker)a).setCurrentTimeContainer.IsVisible = false;
                                                }
                                            }));

        #endregion

        #region EVENTS

        /// <summary>
        /// Raised with null event arguments, so handlers must not read e.
        /// </summary>
        public event EventHandler<FocusEventArgs> DateCleared;
        public event EventHandler<FocusEventArgs> DateSet;

        #endregion

        /// <summary>
        /// Alias of the XAML element, used by the static callbacks to reach the picker through the
        /// instance they receive.
        /// </summary>
        RadDateTimePicker RadDatePicker;
        public MaterialTimePicker()
        {
            // Must run first: radDatePicker does not exist until the XAML is loaded.
            InitializeComponent();

            RadDatePicker = radDatePicker;
            radDatePicker.DefaultHighlightedDate = DateTime.Now;
            // The range defaults are pushed by hand because property-changed callbacks do not fire
            // for default values, so the picker would otherwise never receive them.
            radDatePicker.MinimumDate = MinDate;
            radDatePicker.MaximumDate = MaxDate;

            //Informar se ou não o botão de definir o dia/hora atual deve ser exibido
            Device.BeginInvokeOnMainThread(() => setCurrentTimeContainer.IsVisible = ShowSetCurrentTimeButton.GetValueOrDefault());
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            TriggerTextColor();
        }

        public Color IconColor
        {
            get
            {
                return (Color)GetValue(IconColorProperty);
            }
            set
            {
                // The equality check skips SetValue and the extra notification when the color is
                // unchanged; OnPropertyChanged takes this property's name from the caller.
                if (IconColor != value)
                {
                    SetValue(IconColorProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public DateTime? Date
        {
            get
            {
                return (DateTime?)GetValue(DateProperty);
            }
            set
            {
                if (Date != value)
                {
                    SetValue(DateProperty, value);
                    // This runs only when Date is set through this property; a binding writes
                    // through SetValue and reaches only DateProperty's callback, not this line.
                    TriggerTextColor();
                    OnPropertyChanged();
                }
            }
        }

        public DateTime DefaultDisplayDate
        {
            get
            {
                return (DateTime)GetValue(DefaultDisplayDateProperty);
            }
            set
            {
                if (DefaultDisplayDate != value)
                {
                    SetValue(DefaultDisplayDateProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public DateTime MinDate
        {
            get
            {
                return (DateTime)GetValue(MinDateProperty);
            }
            set
            {
                if (MinDate != value)
                {
                    SetValue(MinDateProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public DateTime MaxDate
        {
            get
            {
                return (DateTime)GetValue(MaxDateProperty);
            }
            set
            {
                if (MaxDate != value)
                {
                    SetValue(MaxDateProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public bool? ShowSetCurrentTimeButton
        {
            get
            {
                return (bool?)GetValue(ShowSetCurrentTimeButtonProperty);
            }
            set
            {
                if (ShowSetCurrentTimeButton != value)
                {
                    SetValue(ShowSetCurrentTimeButtonProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        private void txtEntry_Focused(object sender, FocusEventArgs e)
        {
            TriggerTextColor();

            // After the base recolors the text, white text on focus is replaced by the
            // application's "TextColor" resource.
            if (TextColor == Color.White)
            {
                TextColor = (Color)Application.Current.Resources["TextColor"];
            }
        }

        private void txtEntry_Unfocused(object sender, FocusEventArgs e)
        {
            TriggerTextColor();
        }

        public Command SetCurrentTimeCommand
        {
            get
            {
                // Each read builds a new Command; the update is posted to the main thread, and
                // DateSet is raised after the picker's Date is assigned.
                return new Command(() => 
                {
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        radDatePicker.Date = DateTime.Now;

                        DateSet?.Invoke(this, null);
                    });
                });
            }
        }

        public Command ClearDateCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Unlike SetCurrentTimeCommand, this runs on the caller's thread, and
                    // DateCleared is raised right after the selection is cleared.
                    radDatePicker.ClearSelection();

                    DateCleared?.Invoke(this, null);
                });
            }
        }
    }
}
