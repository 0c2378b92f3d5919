/*
 * Wraps a lookup picker in a view configured from a control description and a form context. The
 * constructor loads the picker's choices from the control's lookups, binds its selected value
 * two-way to the control's binding path on the context, and ties the view's visibility to a
 * per-control entry in the context. The placeholder and required flag also come from the control.
 */
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicLookup : ContentView
    {
        ITorretecFormBuilderContext MainContext;
        public GenericFormBuilder.Domain.Controls.CustomControls.EntryLookupBinding _picker;
        TorretecControl _torretecControl;
        public DynamicLookup(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            // The XAML-named picker exists only after InitializeComponent has run, so this must
            // follow it.
            _picker = picker;

            // The context becomes the source for the path bindings set up below.
            BindingContext = MainContext = context;

            _picker.ItemsSource = control.ControlLookups;
            _picker.SetBinding(GenericFormBuilder.Domain.Controls.CustomControls.EntryLookupBinding.SelectedValueProperty, control.BindingProperty, BindingMode.TwoWay);
            // For a control id of 42 the path is "ControlVisibility[42]", indexing the context's
            // ControlVisibility by that id.
            this.SetBinding(ContentView.IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", BindingMode.TwoWay);
            _picker.Placeholder = control.Text;
            // A null IsRequired on the control becomes false.
            this.IsRequired = control.IsRequired.GetValueOrDefault();

            
        }

        public TorretecControl TorretecControl
        {
            get => _torretecControl;
            set
            {
                // An equal value returns early, so no change notification is raised.
                if (Equals(_torretecControl, value)) return;
                _torretecControl = value;
                OnPropertyChanged();
            }
        }

        public static BindableProperty IsRequiredProperty = BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicEntry), default(bool), BindingMode.OneWay, propertyChanged: isrequiredChanged);
        private static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set
            {
                // Setting the current value again returns without calling SetValue or raising a
                // notification.
                if (IsRequired == value)
                    return;

                SetValue(IsRequiredProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
