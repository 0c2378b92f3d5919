/*
 * Wraps a time picker as one field of a generated form and records user edits in the form context.
 * The constructor binds the picker's Date value and validation message two-way to paths named by
 * the TorretecControl. It binds the view's visibility to the context's ControlVisibility entry for
 * the control's id. It then copies the optional limits, default date, hint and affixes from the
 * definition onto the picker. Setting or clearing the value marks the field's id in the context's
 * DirtyControls collection.
 */
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torretec.Common.Formbuiler.CustomControls.Material;
using System;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicTimePicker : ContentView
    {
        readonly ITorretecFormBuilderContext MainContext;
        /// <summary>
        /// Public handle to the XAML-named picker, assigned in the constructor so outside code can
        /// reach it.
        /// </summary>
        public MaterialTimePicker Datepicker;
        public StackLayout SetCurrentTimeContainer;
        public static BindableProperty IsRequiredProperty = BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicDatePicker), false, BindingMode.OneWay, null, isrequiredChanged, null, null, null);

        private TorretecControl torretecControl;
        public TorretecControl TorretecControl
        {
            get => this.torretecControl;
            set
            {
                if (Equals(torretecControl, value))
                    return;
                torretecControl = value;
                OnPropertyChanged(nameof(TorretecControl));
            }

        }

        private static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
        {

        }

        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set
            {
                if (IsRequired == value)
                    return;
                SetValue(IsRequiredProperty, value);
                OnPropertyChanged(nameof(IsRequired));
            }
        }

        public DynamicTimePicker(TorretecControl control, ITorretecFormBuilderContext context)
        {
            // Must run first: it creates the named datePicker element that every later line uses.
            InitializeComponent();
            MainContext = context;
            BindingContext = MainContext;

            Datepicker = datePicker;
            TorretecControl = control;

            // A clear adds the id every time, without the presence check that the DateSet handler
            // makes.
            datePicker.DateCleared += (sender, e) => { MainContext.DirtyControls.Add(control.BindingControlId); };
            
             // Adds the id only when it is absent, so repeated sets leave a single entry from this
             // handler.
             datePicker.DateSet += (sender, e) => { if (!MainContext.DirtyControls.Contains(control.BindingControlId)) { MainContext.DirtyControls.Add(control.BindingControlId); } };
            datePicker.SetBinding(MaterialTimePicker.DateProperty, control.BindingProperty, BindingMode.TwoWay);
            this.SetBinding(IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", BindingMode.TwoWay);

            datePicker.Label = control.Text;
            IsRequired = control.IsRequired ?? false;

            datePicker.SetBinding(BaseMaterialContentView.ValidationMessageProperty, control.ValidationMessageBindingProperty, BindingMode.TwoWay);

            // Each limit or default is applied only when the definition supplies it; a null
            // DateSetup leaves all of the picker's own defaults in place.
            if (control.DateSetup != null)
            {
                if (control.DateSetup.MinValue.HasValue)
                    Datepicker.MinDate = control.DateSetup.MinValue.Value;
                if (control.DateSetup.MaxValue.HasValue)
                    Datepicker.MaxDate = control.DateSetup.MaxValue.Value;
                if (control.DateSetup.DefaultDate.HasValue)
                    Datepicker.DefaultDisplayDate = control.DateSetup.DefaultDate.Value;

                if(control.DateSetup.ShowSetCurrentDateTime.HasValue)
                    Datepicker.ShowSetCurrentTimeButton = control.DateSetup.ShowSetCurrentDateTime;
                
            }
            // A null hint, prefix or postfix leaves the picker's own value untouched.
            if (control.Hint != null)
            {
                Datepicker.Hint = control.Hint;
            }
            if (control.Prefix != null)
            {
                Datepicker.Prefix = control.Prefix;
            }
            if (control.Postfix != null)
            {
                Datepicker.Postfix = control.Postfix;
            }
        }
    }
}
