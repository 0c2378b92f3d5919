/*
 * Provides a form-builder toggle switch that shows a detail section while it is on. The
 * two-argument constructor connects the view to a form control description and a shared context.
 * It binds the toggle state, the first inner control's text and the view's visibility two-way into
 * that context, and tapping the toggle layout flips the state. Each change of IsToggled runs
 * ItemsChanged, which swaps the on and off images and shows or hides the details. Setting
 * IsRequired marks the label, and if the bound value is still empty it also flashes the
 * background.
 */
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomToggleSwitchWithDetail : ContentView
    {
        /// <summary>
        /// The default mode is two-way, so a tap that flips IsToggled also writes back to the bound
        /// source.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create("IsToggled", typeof(bool), typeof(CustomToggleSwitch), false, BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(ItemsChanged));

        /// <summary>
        /// Only the two-argument constructor sets this. The IsRequired setter reads it whenever the
        /// value changes, so call that setter only on views built with that constructor.
        /// </summary>
        ITorretecFormBuilderContext MainContext;
        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set
            {
                // Returning early on an equal value avoids a redundant SetValue and a second
                // PropertyChanged.
                if (IsToggled == value)
                {
                    return;
                }
                SetValue(IsToggledProperty, value);
                OnPropertyChanged(nameof(IsToggled));
            }
        }
        TorretecControl _torretecControl; 


        /// <summary>
        /// Static change callback for IsToggledProperty that ignores other bindable types. For
        /// example, true hides ToggleImageOff, shows ToggleImageOn and sets DetailsIsVisible to
        /// true.
        /// </summary>
        private static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var toggleSwitch = bindable as CustomToggleSwitchWithDetail;
            if (toggleSwitch == null)
            {
                return;
            }
            bool valor = (bool)newValue;
            toggleSwitch.ToggleImageOff.IsVisible = !valor;
            toggleSwitch.ToggleImageOn.IsVisible = valor;
            toggleSwitch.DetailsIsVisible = valor;
        }
        public CustomToggleSwitchWithDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext is set to the context before the bindings are created, so their paths
        /// resolve against the context.
        /// </summary>
        public CustomToggleSwitchWithDetail(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            MainContext = context;
            BindingContext = MainContext;
            TorretecControl = control;
            this.SetBinding(IsToggledProperty, control.BindingProperty, BindingMode.TwoWay);
            // Takes the binding path of the first entry in InnerControls, so the control needs at
            // least one inner control.
            this.SetBinding(Editor.TextProperty, control.InnerControls.FirstOrDefault().BindingProperty, BindingMode.TwoWay);
            // Indexes ControlVisibility by the control id. For example, id 7 gives the path
            // "ControlVisibility[7]", which lets the context show or hide this view per control.
            this.SetBinding(IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", BindingMode.TwoWay);
            controlLabel.Text = control.Text;
            // IsRequired still holds its default false here. Later changes made through its setter
            // refresh the label.
            controlLabel.ShowAsRequired = IsRequired;
            var labeltap = new TapGestureRecognizer();
            ToggleLayout.GestureRecognizers.Add(labeltap);
            // Inverting the state here also updates the context through the two-way binding.
            labeltap.Tapped += (object g, EventArgs r) => {
                IsToggled = !IsToggled;
            };
        }
        #region DependencyProperty
        /// <summary>
        /// No binding drives this value. ItemsChanged sets it, so it follows IsToggled.
        /// </summary>
        public static BindableProperty DetailsIsVisibleProperty = BindableProperty.Create(nameof(DetailsIsVisible), typeof(bool), typeof(DynamicEntry), false, BindingMode.OneWay);
        #region DetailsIsVisible
        public bool DetailsIsVisible
        {
            get { return (bool)GetValue(DetailsIsVisibleProperty); }
            set
            {
                if (DetailsIsVisible == value)
                {
                    return;
                }
                SetValue(DetailsIsVisibleProperty, value);
                OnPropertyChanged(nameof(DetailsIsVisible));
            }
        }

        /// <summary>
        /// A plain property, not a bindable one. It raises PropertyChanged only when Object.Equals
        /// reports a difference.
        /// </summary>
        public TorretecControl TorretecControl
        {
            get { return _torretecControl;}
            set {
                if (Object.Equals(_torretecControl, value))
                {
                    return;
                }
                _torretecControl = value;
                OnPropertyChanged(nameof(TorretecControl));
            }
        } 
        #endregion
        #endregion
        #region IsRequired
        /// <summary>
        /// The change callback is empty. Setting the value through SetValue or a binding therefore
        /// skips the label update and the flash that the setter performs.
        /// </summary>
        public static BindableProperty IsRequiredProperty = BindableProperty.Create(nameof(IsRequired),
                typeof(bool), typeof(DynamicEntry), false, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate(isrequiredChanged));
        static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }
        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set
            {
                if (IsRequired == value)
                {
                    return;
                }
                // The value is read from ControlValues by BindingControlId; null or empty counts as
                // unfilled.
                var Value = MainContext.ControlValues.ContainsKey(TorretecControl.BindingControlId) ? MainContext.ControlValues[TorretecControl.BindingControlId] : null;
                // The flash happens only when switching to required while nothing has been
                // entered.
                if (value && string.IsNullOrEmpty(Value?.ToString()))
                {
                    // The task is not awaited, so the setter returns at once. After 400 ms the
                    // background fades to red over 500 ms, then back to white over another 500 ms.
                    Task.Run(async () =>
                    {
                        await Task.Delay(400);
                        await this.ColorTo(Color.FromHex("#FFFFFF"), Color.FromHex("#f44336"), c => BackgroundColor = c, 500);
                        await this.ColorTo(Color.FromHex("#f44336"), Color.FromHex("#FFFFFF"), c => BackgroundColor = c, 500);
                    });
                }
                // The label is updated after SetValue so that it reads the new value.
                SetValue(IsRequiredProperty, value);
                controlLabel.ShowAsRequired = IsRequired;
                OnPropertyChanged(nameof(IsRequired));
            }
        }
        #endregion

        /// <summary>
        /// Fades from one colour to another over length milliseconds, handing each step to callback.
        /// </summary>
        Task<bool> ColorTo(Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            var done = new TaskCompletionSource<bool>();
            // Each channel is interpolated linearly by the progress t, which runs from 0 to 1. For
            // example, R going from 1.0 to 0.2 is 0.6 at t = 0.5.
            new Animation(t => callback(Color.FromRgba(
                    fromColor.R + t * (toColor.R - fromColor.R),
                    fromColor.G + t * (toColor.G - fromColor.G),
                    fromColor.B + t * (toColor.B - fromColor.B),
                    fromColor.A + t * (toColor.A - fromColor.A))))
                .Commit(this, nameof(ColorTo), 16, length, easing, (v, cancelled) => done.SetResult(cancelled));
            // The task completes when the animation finishes, and its result is true if the
            // animation was cancelled.
            return done.Task;
        }
    }
}
