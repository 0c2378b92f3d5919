/*
 * Wraps a material date picker for a form field, binding its date, visibility and validation
 * message to the shared form context. Minimum and maximum limits come from the control definition,
 * either as the literal CurrentDate or as a yyyyMMdd string, and are stored in the control's
 * DateSetup, which is created on demand. InitDateSetup pushes that setup onto the picker and
 * clamps the default display date into range. ChangeMinDateValue lets other code move the minimum
 * later, clearing a selected date that falls before it. Clearing the date marks the field as dirty
 * in the context.
 */
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.Formbuiler.CustomControls.Material;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicDatePicker : ContentView
    {
        /// <summary>
        /// Public handle to the XAML picker, assigned in the constructor so other code can adjust
        /// its limits and texts.
        /// </summary>
        public MaterialDatePicker Datepicker;
        public DynamicDatePicker(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            this.BindingContext = context;
            Datepicker = datePicker;
            TorretecControl = control;
            // Each clear adds the control id to the context's DirtyControls collection.
            datePicker.DateCleared += (sender, e) =>
            {
                context.DirtyControls.Add(control.BindingControlId);
            };
            datePicker.SetBinding(MaterialDatePicker.DateProperty, control.BindingProperty, mode: BindingMode.TwoWay);
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]", mode: BindingMode.TwoWay);

            datePicker.Label = control.Text;
            // A null IsRequired on the definition is treated as not required.
            this.IsRequired = control.IsRequired ?? false;
            datePicker.SetBinding(BaseMaterialContentView.ValidationMessageProperty, control.ValidationMessageBindingProperty, mode: BindingMode.TwoWay);

            if (control.MinValue != null)
            {
                if (control.DateSetup == null)
                    control.DateSetup = new DateSetup();

                // CurrentDate only sets a flag; the actual date is read when InitDateSetup runs.
                // Any other text is parsed exactly as four-digit year, two-digit month and
                // two-digit day in the invariant culture. If parsing fails, no minimum is set.
                if (control.MinValue.ToString() == "CurrentDate")
                {
                    control.DateSetup.MinValueIsCurrentDate = true;
                }
                else if (DateTime.TryParseExact(control.MinValue.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                {
                    control.DateSetup.MinValue = dt;
                }
            }

            if (control.MaxValue != null)
            {
                if (control.DateSetup == null)
                    control.DateSetup = new DateSetup();

                if (control.MaxValue.ToString() == "CurrentDate")
                {
                    control.DateSetup.MaxValueIsCurrentDate = true;
                }
                else if (DateTime.TryParseExact(control.MaxValue.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                {
                    control.DateSetup.MaxValue = dt;
                }
            }
            // Runs after both limits are parsed so they are applied to the picker together.
            InitDateSetup();
            // Hint, prefix and postfix replace the picker's values only when the definition
            // supplies them.
            if (control.Hint != null)
                this.Datepicker.Hint = control.Hint;
            if (control.Prefix != null)
                this.Datepicker.Prefix = control.Prefix;
            if (control.Postfix != null)
                this.Datepicker.Postfix = control.Postfix;
        }
        public TorretecControl TorretecControl
        {
            get { return torretecControl; }
            set
            {
                if (object.Equals(torretecControl, value))
                {
                    return;
                }

                torretecControl = value;
                OnPropertyChanged(nameof(TorretecControl));
            }
        }
        TorretecControl torretecControl;

        public static BindableProperty IsRequiredProperty =
BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicDatePicker), false, BindingMode.OneWay, null, isrequiredChanged);

        static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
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

        /// <summary>
        /// Requires TorretecControl to be set, which the constructor does. The comparison uses date
        /// parts only, and a null current date compares false, so nothing is cleared.
        /// </summary>
        public void ChangeMinDateValue(DateTime dateTime)
        {

            if (this.TorretecControl.DateSetup == null)
            {
                TorretecControl.DateSetup = new DateSetup();
            }
            this.TorretecControl.DateSetup.MinValue = dateTime;
            if (this.datePicker.Date?.Date < dateTime.Date)
            {
                this.datePicker.ClearDateCommand.Execute(null);
            }
            // Reapplies the whole setup; when MinValueIsCurrentDate has a value, the picker's
            // minimum is still replaced by the current time.
            this.InitDateSetup();
        }

        /// <summary>
        /// The order matters: explicit limits and the default date are applied first, then the
        /// CurrentDate flags override the limits. The flags are checked with HasValue only, so a
        /// flag stored as false also applies the current time.
        /// </summary>
        public void InitDateSetup()
        {
            if (TorretecControl.DateSetup != null)
            {
                if (TorretecControl.DateSetup.MinValue.HasValue)
                {
                    this.Datepicker.MinDate = TorretecControl.DateSetup.MinValue.Value;
                }

                if (TorretecControl.DateSetup.MaxValue.HasValue)
                {
                    this.Datepicker.MaxDate = TorretecControl.DateSetup.MaxValue.Value;
                }

                if (TorretecControl.DateSetup.DefaultDate.HasValue)
                {
                    this.Datepicker.DefaultDisplayDate = TorretecControl.DateSetup.DefaultDate.Value;
                }

                if (TorretecControl.DateSetup.MinValueIsCurrentDate.HasValue)
                {
                    this.Datepicker.MinDate = DateTime.Now;
                }

                if (TorretecControl.DateSetup.MaxValueIsCurrentDate.HasValue)
                {
                    this.Datepicker.MaxDate = DateTime.Now;
                }


                // The lower bound is checked first, so if MinDate is later than MaxDate the
                // default ends at MaxDate. For example, with min day 10 and max day 5, a default
                // of day 1 is raised to 10, then lowered to 5.
                if (this.Datepicker.DefaultDisplayDate < this.Datepicker.MinDate)
                {
                    this.Datepicker.DefaultDisplayDate = this.Datepicker.MinDate;
                }

                if (this.Datepicker.DefaultDisplayDate > this.Datepicker.MaxDate)
                {
                    this.Datepicker.DefaultDisplayDate = this.Datepicker.MaxDate;
                }
            }
        }
    }
}
