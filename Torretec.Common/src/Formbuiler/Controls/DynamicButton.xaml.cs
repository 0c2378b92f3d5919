/*
 * Renders a form-builder control as a tappable button. The constructor binds the view to the
 * form-builder context, ties its visibility to the context's ControlVisibility entry for the
 * control's binding id, and copies the label and required flag from the control. A tap plays a
 * short shrink-and-restore animation on the container and runs each action the control carries,
 * passing the control and the context.
 */
using System;
using System.Threading.Tasks;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicButton : ContentView
    {
        #region Fields 
        TorretecControl _torretecControl;
        #endregion

        #region Constructors
        private ITorretecFormBuilderContext MainContext;
        public DynamicButton(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            MainContext = context;
            this.BindingContext = MainContext;
            TorretecControl = control;
            // The binding path is built from the control's id, so a BindingControlId of 5 yields
            // "ControlVisibility[5]", read one way from the context.
            this.SetBinding(IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", BindingMode.OneWay);
            btn.Text = control.Text;

            // A null IsRequired on the control becomes false here.
            IsRequired = control.IsRequired.GetValueOrDefault();
        }

        #endregion

        #region Data Members
        /// <summary>
        /// Actions run in list order, each receiving the same control and context; a null list does
        /// nothing, and an exception from one action stops the ones after it.
        /// </summary>
        void Btn_Clicked(object sender, EventArgs e)
        {
            if (TorretecControl.Actions != null)
                foreach (var item in TorretecControl.Actions)
                {
                    item(TorretecControl, MainContext);
                }
        }

        #endregion

        #region Properties
        public TorretecControl TorretecControl
        {
            get => _torretecControl;
            set
            {
                // Returning on an equal value keeps PropertyChanged from firing when the same
                // control is assigned again.
                if (object.Equals(_torretecControl, value))
                {
                    return;
                }

                _torretecControl = value;
                OnPropertyChanged();
            }
        }

        public bool IsDisabled
        {
            get { return (bool)GetValue(IsDisabledProperty); }

            set
            {
                // The equality check means OnPropertyChanged is raised only when the value
                // actually changes.
                if (IsDisabled == value)
                    return;

                SetValue(IsDisabledProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both flags start as false and bind two-way by default.
        /// </summary>
        public static BindableProperty IsRequiredProperty =
           BindableProperty.Create(propertyName: "IsRequired",
               returnType: typeof(bool),
               declaringType: typeof(DynamicEntry),
               defaultValue: false,
               propertyChanged: null,
               defaultBindingMode: BindingMode.TwoWay);


        public static BindableProperty IsDisabledProperty = BindableProperty.Create(propertyName: "IsDisabled",
                                                                                           returnType: typeof(bool),
                                                                                           declaringType: typeof(DynamicEntry),
                                                                                           defaultValue: false,
                                                                                           propertyChanged: null,
                                                                                           defaultBindingMode: BindingMode.TwoWay
                                                                                           );

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }

            set
            {
                if (IsRequired == value)
                    return;

                SetValue(IsRequiredProperty, value);
                OnPropertyChanged();
            }
        }

        #endregion

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The animation is posted to the main thread from a background task, so the actions
            // below start without waiting for it; the container shrinks to 65% over 100 ms, then
            // grows back over 100 ms.
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await container.ScaleTo(0.65, 100);
                    await container.ScaleTo(1, 100);
                });
            });
            Btn_Clicked(sender, e);
        }
    }
}
