/*
 * Builds a segmented button picker from a form-builder control description and wires it to a
 * shared form context. The constructor makes the context the binding context and fills the
 * segments from the lookup display texts. It then binds the selected index and the view's
 * visibility to paths named by the control, so the context holds the chosen value and decides
 * visibility. Label text, colours, the required marker and the enabled state are copied from the
 * control once.
 */
using Torretec.Common.FormBuilder.Interfaces;
using Telerik.XamarinForms.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torretec.Common.Converters;
using Torretec.Common.Formbuiler.CustomControls.Material;
using Telerik.XamarinForms.Input;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicButtonPicker : ContentView
    {
        ITorretecFormBuilderContext MainContext;
        private StackLayout mastak;

        public StackLayout MainStack
        {
            get
            {
                return mastak;
            }

            set
            {
                if (Equals(mastak, value))
                    return;

                mastak = value;

                OnPropertyChanged("MainStack");
            }
        }

        public DynamicButtonPicker(FormBuilder.Models.TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();

            MainContext = context;

            // Must come before the SetBinding calls below, because their paths resolve against
            // this context and not against the control model.
            BindingContext = MainContext;

            // Segment order follows ControlLookups order, so the bound selected index is a
            // position in that list; index 1 means the second lookup's text.
            picker.ItemsSource = control.ControlLookups.Select(o => o.DisplayText).ToList();


            MainStack = mainStack;

            // Two-way, so tapping a segment writes back through IntToBoolConverter to the context
            // property named by control.BindingProperty.
            picker.SetBinding(RadSegmentedControl.SelectedIndexProperty, control.BindingProperty, mode: BindingMode.TwoWay, converter: new IntToBoolConverter());


            // Visibility is read from the context's indexer; a BindingControlId of 7 gives the
            // path ControlVisibility[7].
            this.SetBinding(IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", mode: BindingMode.TwoWay);

            controlLabel.Text = control.Text;


            // FromHex runs inside try, so an unparsable colour string is ignored and the label
            // keeps its XAML colour.
            if (!string.IsNullOrEmpty(control.TextColor))
            {
                try
                {
                    Xamarin.Forms.Color colour = Xamarin.Forms.Color.FromHex(control.TextColor);
                    controlLabel.TextColor = colour;
                }
                catch (Exception ex)
                {

                }
            }
            if (!string.IsNullOrEmpty(control.BackgroundColor))
            {
                try
                {
                    Xamarin.Forms.Color colour2 = Xamarin.Forms.Color.FromHex(control.BackgroundColor);
                    mainStack.BackgroundColor = colour2;
                }
                catch (Exception ex)
                {

                }
            }


            // A null IsRequired counts as false. The label is set directly because the IsRequired
            // setter returns early when the value equals the current one.
            controlLabel.ShowAsRequired = IsRequired = control.IsRequired ?? false;

            picker.IsEnabled = !control.IsDisabled.GetValueOrDefault();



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
            BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicEntry), false, BindingMode.OneWay, null, isrequiredChanged, null, null, null);

        public bool IsRequired
        {
            get
            {
                return (bool)GetValue(IsRequiredProperty);
            }

            set
            {
                // Only this CLR setter updates the label; a value set through SetValue or a
                // binding changes the property without touching controlLabel.
                if (IsRequired == value)
                    return;

                SetValue(IsRequiredProperty, value);

                controlLabel.ShowAsRequired = IsRequired;

                OnPropertyChanged("IsRequired");
            }
        }
    }
}
