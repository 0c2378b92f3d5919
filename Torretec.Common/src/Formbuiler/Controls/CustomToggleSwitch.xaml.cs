/*
 * Tappable on/off switch for a generated form that shows one of two images according to a bindable
 * IsToggled value. The form constructor binds IsToggled two-way to the model property named by the
 * control, and IsVisible to the context's ControlVisibility entry for that control, then fills the
 * caption label. Taps flip IsToggled. The property-changed callback then swaps the images, and the
 * two-way binding carries the new value back to the context.
 */
using System; using System.Collections.Generic; using System.ComponentModel; using System.Reflection; using System.Runtime.CompilerServices; using Xamarin.Forms; using Xamarin.Forms.Xaml; using System.IO; using Xamarin.Forms.Internals;using System.Threading.Tasks; using Torretec.Common.FormBuilder.Interfaces; using Torretec.Common.FormBuilder.Models;
namespace Torretec.Common.Formbuiler.Controls { 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomToggleSwitch : global::Xamarin.Forms.ContentView {
    public CustomToggleSwitch()
    {
        InitializeComponent();
        // This constructor has no form control to check, so taps always toggle.
        SetTapGesture();
    }

    ITorretecFormBuilderContext MainContext;
    TorretecControl _torretecControl;

    public CustomToggleSwitch(TorretecControl control, ITorretecFormBuilderContext context)
    {
        InitializeComponent();
        MainContext = context;
        // The context becomes the binding source, so the paths below are resolved against it
        // rather than against this view.
        BindingContext = MainContext;
        TorretecControl = control;

        // control.BindingProperty is used as a path on the context; TwoWay writes each tap's
        // result back into that model property.
        this.SetBinding(CustomToggleSwitch.IsToggledProperty, control.BindingProperty, BindingMode.TwoWay);
        // Builds an indexer path, e.g. BindingControlId "7" gives "ControlVisibility[7]", so
        // visibility follows that entry of the context.
        this.SetBinding(ContentView.IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", BindingMode.TwoWay);
        controlLabel.Text = control.Text;
        // A null IsRequired counts as false, and the same value marks the caption label.
        controlLabel.ShowAsRequired = IsRequired = control.IsRequired ?? false;
        
        // A null IsDisabled counts as enabled. A disabled control gets no tap handler, so it shows
        // the bound value but tapping cannot change it.
        if (!(control.IsDisabled ?? false))
            SetTapGesture();
    }

    void SetTapGesture()
    {
        var tapGesture = new global::Xamarin.Forms.TapGestureRecognizer();
        ToggleLayout.GestureRecognizers.Add(tapGesture);
        tapGesture.Tapped += (g, r) =>
        {
            // Setting the property runs the change callback and pushes the value out through the
            // two-way binding.
            IsToggled = !IsToggled;
        };
    }

    public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(CustomToggleSwitch), false, BindingMode.TwoWay, null, ItemsChanged, null, null, null);
    public bool IsToggled
    {
        get { return (bool)GetValue(IsToggledProperty); }
        set
        {
            if (IsToggled == value)
                return;
            SetValue(IsToggledProperty, value);
            OnPropertyChanged(nameof(IsToggled));
        }
    }

    private static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable != null)
        {
            var v = bindable as CustomToggleSwitch;
            if (v != null)
            {
                bool check = false;
                if (newValue != null)
                {
                    // A null new value leaves check false, which shows the off image.
                    check = (bool)newValue;
                }
                // Only one of the two images is visible at a time.
                v.ToggleImageOff.IsVisible = !check;
                v.ToggleImageOn.IsVisible = check;
            }
        }
    }

    public TorretecControl TorretecControl
    {
        get { return _torretecControl; }
        set
        {
            if (Equals(_torretecControl, value))
                return;
            _torretecControl = value;
            OnPropertyChanged(nameof(TorretecControl));
        }
    }	

	// isrequired property declaration
	public static global::Xamarin.Forms.BindableProperty IsRequiredProperty = global::Xamarin.Forms.BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicEntry), false, global::Xamarin.Forms.BindingMode.OneWay, null, isrequiredChanged, null, null, null);
        private static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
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
                // Keeps the caption's required marker in step when code sets this property.
                controlLabel.ShowAsRequired = IsRequired;
                OnPropertyChanged(nameof(IsRequired));
            }
        }
 }
}
