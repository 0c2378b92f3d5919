/*
 * Wraps a Telerik RadDatePicker in a material-styled content view and exposes bindable properties
 * that feed it. The MinDate, MaxDate and DefaultDisplayDate properties push their values into the
 * inner picker through propertyChanged callbacks, and the constructor copies the starting values
 * in once. A Date change clears ValidationMessage, and when it comes through the setter it also
 * re-runs TriggerTextColor. Focus changes and binding-context changes re-run TriggerTextColor too,
 * and ClearDateCommand empties the picker and raises DateCleared.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telerik.XamarinForms.Input;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialDatePicker : BaseMaterialContentView
    {
        /// <summary>
        /// Lets the static propertyChanged callbacks reach the inner picker, since they only
        /// receive the owning control.
        /// </summary>
        RadDatePicker RadDatePicker;

        public event EventHandler<FocusEventArgs> DateCleared;

        public MaterialDatePicker()
        {
            InitializeComponent();

            // Has to be set before any callback that uses this field can run.
            RadDatePicker = radDatePicker;
            radDatePicker.DefaultHighlightedDate = DateTime.Now;
            // Xamarin.Forms does not call propertyChanged for default values, so the defaults are
            // copied here by hand: 1 Jan 1900 and five years after the statics were initialized.
            radDatePicker.MinimumDate = MinDate;
            radDatePicker.MaximumDate = MaxDate;
        }

        /// <summary>
        /// A new binding context can bring a different Date, so the text colour is worked out
        /// again.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            TriggerTextColor();
        }

        #region Bindable Properties

        public static BindableProperty IconColorProperty = BindableProperty.Create("IconColor", typeof(Color), typeof(MaterialDatePicker), defaultBindingMode: BindingMode.TwoWay);
        public Color IconColor
        {
            set
            {
                // Skips SetValue and the extra PropertyChanged when the value has not changed.
                if (IconColor == (Color)value) return;
                SetValue(IconColorProperty, (Color)value);
                OnPropertyChanged(nameof(IconColor));
            }
            get
            {
                return (Color)GetValue(IconColorProperty);
            }
        }

        /// <summary>
        /// This callback runs for every value change, including ones from bindings that call
        /// SetValue directly, so validation is always cleared.
        /// </summary>
        public static BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime?), typeof(MaterialDatePicker), propertyChanged: (a, e, o) =>
        {
            ((MaterialDatePicker)a).ValidationMessage = null;
        }
        , defaultBindingMode: BindingMode.OneWay);
        public DateTime? Date
        {
            set
            {
                // Only this setter path calls TriggerTextColor; bound updates skip it and rely on
                // the callback alone.
                if ((DateTime?)Date == (DateTime?)value) return;
                SetValue(DateProperty, (DateTime?)value);
                TriggerTextColor();
                OnPropertyChanged(nameof(Date));
            }
            get
            {
                return (DateTime?)GetValue(DateProperty);
            }
        }

        /// <summary>
        /// Registered under the name "MinDate"; its default is the time the type was initialized,
        /// and the callback copies each new value into DefaultHighlightedDate.
        /// </summary>
        public static BindableProperty DefaultDisplayDateProperty = BindableProperty.Create("MinDate", typeof(DateTime?), typeof(MaterialDatePicker), DateTime.Now, propertyChanged: (a, e, o) =>
        {
            ((MaterialDatePicker)a).RadDatePicker.DefaultHighlightedDate = (DateTime)o;
        }
        , defaultBindingMode: BindingMode.OneWay);
        public DateTime DefaultDisplayDate
        {
            set
            {
                if ((DateTime)DefaultDisplayDate == (DateTime)value) return;
                SetValue(DefaultDisplayDateProperty, (DateTime)value);
                OnPropertyChanged(nameof(DefaultDisplayDate));
            }
            get
            {
                return (DateTime)GetValue(DefaultDisplayDateProperty);
            }
        }

        /// <summary>
        /// The callback copies each new bound value into the picker's MinimumDate.
        /// </summary>
        public static BindableProperty MinDateProperty = BindableProperty.Create("MinDate", typeof(DateTime?), typeof(MaterialDatePicker), new DateTime(1900, 1, 1), propertyChanged: (a, e, o) =>
        {
            ((MaterialDatePicker)a).RadDatePicker.MinimumDate = (DateTime)o;
        }
        , defaultBindingMode: BindingMode.OneWay);
        public DateTime MinDate
        {
            set
            {
                if ((DateTime)MinDate == (DateTime)value) return;
                SetValue(MinDateProperty, (DateTime)value);
                OnPropertyChanged(nameof(MinDate));
            }
            get
            {
                return (DateTime)GetValue(MinDateProperty);
            }
        }

        /// <summary>
        /// The callback copies each new bound value into the picker's MaximumDate.
        /// </summary>
        public static BindableProperty MaxDateProperty = BindableProperty.Create("MaxDate", typeof(DateTime?), typeof(MaterialDatePicker), DateTime.Now.AddYears(5), propertyChanged: (a, e, o) =>
        {
            ((MaterialDatePicker)a).RadDatePicker.MaximumDate = (DateTime)o;
        }
        , defaultBindingMode: BindingMode.OneWay);
        public DateTime MaxDate
        {
            set
            {
                if ((DateTime)MaxDate == (DateTime)value) return;
                SetValue(MaxDateProperty, (DateTime)value);
                OnPropertyChanged(nameof(MaxDate));
            }
            get
            {
                return (DateTime)GetValue(MaxDateProperty);
            }
        }

        #endregion


        #region Click Events

        void txtEntry_Focused(object sender, FocusEventArgs e)
        {
            TriggerTextColor();

            // White is swapped for the application resource "TextColor"; the indexer throws if
            // that key is missing.
            if (this.TextColor == Color.White)
                TextColor = (Color)Application.Current.Resources["TextColor"];
        }

        void txtEntry_Unfocused(object sender, FocusEventArgs e)
        {
            TriggerTextColor();
        }

        /// <summary>
        /// Each read builds a new Command, and DateCleared is raised with null args, so handlers
        /// must not read them.
        /// </summary>
        public Command ClearDateCommand
        {
            get
            {
                return new Command(() => {
                    radDatePicker.ClearSelection();
                    DateCleared?.Invoke(this, null);
                });
            }
        }

        #endregion
    }
}
