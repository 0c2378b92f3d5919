/*
 * Builds a material checkbox from a form-builder control description and binds it to a shared form
 * context. The checked state, validation message and visibility are bound to paths named by the
 * control, resolved against the context. Label, hint, prefix, postfix and disabled state are
 * copied from the control once. Later changes to the disabled state go through the IsDisabled
 * setter, which queues the enable change on the main thread.
 */
using Torretec.Common.FormBuilder.Interfaces;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torretec.Common.Formbuiler.CustomControls.Material;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicCheckbox : ContentView
    {

        ITorretecFormBuilderContext MainContext;



        private MaterialCheckbox ChkBox;
        /// <summary>
        /// Only loads the XAML; no context, bindings or control values are applied.
        /// </summary>
        public DynamicCheckbox()
        {
            InitializeComponent();

        }

        public DynamicCheckbox(FormBuilder.Models.TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();

            MainContext = context;

            BindingContext = MainContext;
            TorretecControl = control;


            // ChkBox aliases the XAML element chkBox, and the rest of the class works through this
            // field.
            ChkBox = chkBox;







            // Two-way, so ticking the box writes back to the context property named by
            // control.BindingProperty.
            ChkBox.SetBinding(MaterialCheckbox.IsCheckedProperty, control.BindingProperty, mode: BindingMode.TwoWay);


            // For a BindingControlId of 3 the path becomes ControlVisibility[3], read from the
            // context's indexer.
            this.SetBinding(IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", mode: BindingMode.TwoWay);

            ChkBox.Label = control.Text;




            // Lets the context push a validation message onto the checkbox through the property
            // named by ValidationMessageBindingProperty.
            chkBox.SetBinding(BaseMaterialContentView.ValidationMessageProperty, control.ValidationMessageBindingProperty, mode: BindingMode.TwoWay);

            if (control.IsDisabled.GetValueOrDefault())
            {
                // Disabling is queued on the main thread rather than applied at once; a null
                // IsDisabled leaves the box enabled.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ChkBox.IsEnabled = false;
                }
                );
            }

            // Null values are skipped, so the checkbox keeps its own defaults for hint, prefix and
            // postfix.
            if (control.Hint != null)
            {
                ChkBox.Hint = control.Hint;
            }
            if (control.Prefix != null)
            {
                ChkBox.Prefix = control.Prefix;
            }
            if (control.Postfix != null)
            {
                ChkBox.Postfix = control.Postfix;
            }


        }


        public static BindableProperty IsDisabledProperty = BindableProperty.Create("IsDisabled", typeof(bool), typeof(DynamicEntry), false, BindingMode.OneWay);

        public bool IsDisabled
        {
            get
            {
                return (bool)GetValue(IsDisabledProperty);
            }

            set
            {
                if (IsDisabled == value)
                    return;

                SetValue(IsDisabledProperty, value);
                // Runs only through this CLR setter. SetValue or a binding on IsDisabledProperty
                // alone leaves ChkBox.IsEnabled unchanged, since the property has no change
                // callback.
                IsDisabledChange(value);
                OnPropertyChanged(nameof(IsDisabled));
            }
        }

        private void IsDisabledChange(bool value)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ChkBox.IsEnabled = !value;
            }
            );
        }

        private FormBuilder.Models.TorretecControl _torretecControl;

        public FormBuilder.Models.TorretecControl TorretecControl
        {
            get
            {
                return _torretecControl;
            }

            set
            {
                if (Equals(_torretecControl, value))
                    return;

                _torretecControl = value;

                OnPropertyChanged(nameof(TorretecControl));
            }
        }

        private static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue) { }
        public static BindableProperty IsRequiredProperty =
            BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicEntry), false, BindingMode.OneWay, null, isrequiredChanged);

        public bool IsRequired
        {
            get
            {
                return (bool)GetValue(IsRequiredProperty);
            }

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
