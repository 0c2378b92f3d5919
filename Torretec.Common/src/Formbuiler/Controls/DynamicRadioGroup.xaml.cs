/*
 * Builds a radio-button form field from a TorretecControl description and binds it two-way to the
 * shared form context. Its selected value, validation message and visibility are bound through
 * paths named on the control. The constructor must call InitializeComponent before anything else
 * so that the picker from the XAML exists. Item clicks record the field and the form as dirty, and
 * colors are applied later on the main thread.
 */
using System;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Formbuiler.CustomControls.Material;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicRadioGroup : ContentView
    {
        /// <summary>
        /// Shared form context, used as the binding source and as the place where clicks record
        /// dirty state.
        /// </summary>
        ITorretecFormBuilderContext MainContext;
        public MaterialRadioGroup _picker;

        public DynamicRadioGroup(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            // Exposes the element named in the XAML; this only works after InitializeComponent has
            // created it.
            _picker = picker;
            TorretecControl = control;
            // With the context as BindingContext, every binding path below, such as
            // control.BindingProperty, is resolved against it.
            BindingContext = MainContext = context;

            _picker.ItemsSource = control.ControlLookups;
            if (control.ValueType == TorretecValueType.String)
            {
                picker.SetBinding(MaterialRadioGroup.SelectedValueProperty, control.BindingProperty, BindingMode.TwoWay);
            }
            // The value type picks which selected-value property gets the binding: Int goes to
            // SelectedIntValue, Guid goes to SelectedGuidValue, and any other type, String
            // included, goes to SelectedValue.
            if (control.ValueType == TorretecValueType.Int)
            {
                picker.SetBinding(MaterialRadioGroup.SelectedIntValueProperty, control.BindingProperty, BindingMode.TwoWay);          
            }
            else if (control.ValueType == TorretecValueType.Guid)
            {              
                picker.SetBinding(MaterialRadioGroup.SelectedGuidValueProperty, control.BindingProperty, BindingMode.TwoWay);
            }
            else
            {
                picker.SetBinding(MaterialRadioGroup.SelectedValueProperty, control.BindingProperty, BindingMode.TwoWay);          
            }
            picker.SetBinding(Torretec.Common.FormBuilder.CustomControls.Material.Base.BaseMaterialContentView.ValidationMessageProperty, control.ValidationMessageBindingProperty, BindingMode.TwoWay);


            // Visibility is read through the context's ControlVisibility indexer with the
            // control's id, so an id of Q7 gives the path ControlVisibility[Q7].
            this.SetBinding(IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", BindingMode.TwoWay);

            _picker.SetBinding(MaterialRadioGroup.SelectedGuidValueProperty, control.BindingProperty, BindingMode.TwoWay);
            _picker.OnItemClick += _picker_OnItemClick;
            _picker.Label = control.Text;
            // Hint, Prefix and Postfix are copied only when they are not null, so a null keeps the
            // picker's own value.
            if (control.Hint != null)
            {
                _picker.Hint = control.Hint;
            }
            if (control.Prefix != null)
            {
                _picker.Prefix = control.Prefix;
            }

            if (control.Postfix != null)
            {
                _picker.Postfix = control.Postfix;
            }

          


            // A null IsRequired on the control counts as not required.
            IsRequired = control.IsRequired ?? false;
           

            // This callback is queued and runs after the constructor returns. Each color is a hex
            // string, and a parse exception is caught so the field still builds.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!string.IsNullOrEmpty(control.TextColor))
                {
                    try
                    {
                        Color color = Color.FromHex(control.TextColor);
                        picker.TextLabel.TextColor = color;
                        picker.ItemTextColor = color;
                    }
                    catch (Exception ex)
                    {
                    }
                }

                if (!string.IsNullOrEmpty(control.BackgroundColor))
                {
                    try
                    {
                        Color color = Color.FromHex(control.BackgroundColor);
                        picker.PublicStack.BackgroundColor = color;

                    }
                    catch (Exception ex)
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Adds this control's id to the context's DirtyControls and flags the whole form as dirty,
        /// on every click.
        /// </summary>
        private void _picker_OnItemClick(object sender, EventArgs e)
        {
            this.MainContext.DirtyControls.Add(TorretecControl.BindingControlId);
            this.MainContext.FormBuilder.IsDirty = true;
        }

        TorretecControl _torretecControl;

        public TorretecControl TorretecControl
        {
            get
            {
                return this._torretecControl;
            }

            set
            {
                // An equal value returns early, so no PropertyChanged is raised.
                if (object.Equals(this._torretecControl, value))
                {
                    return;
                }

                this._torretecControl = value;

                OnPropertyChanged("TorretecControl");
            }
        }

        static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
        {

        }

        public static BindableProperty IsRequiredProperty = BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicBindablePicker), default(bool), BindingMode.OneWay, null, isrequiredChanged);

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set
            {
                // An unchanged value is skipped, so no change notification is raised.
                if (IsRequired == value)
                {
                    return;
                }
                SetValue(IsRequiredProperty, value);
                OnPropertyChanged("IsRequired");
            }
        }


    }
}
