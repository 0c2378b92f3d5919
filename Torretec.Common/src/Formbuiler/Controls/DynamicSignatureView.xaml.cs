/*
 * Wraps a signature pad as one field of a generated form and ties it to the form context passed
 * in. The constructor makes that context the binding context. It binds the pad's signature value
 * and validation message two-way to paths named by the TorretecControl, and binds the view's
 * visibility to the context's ControlVisibility entry for the control's id. IsDisabled reaches the
 * pad by toggling its IsEnabled; IsRequired is only stored.
 */
using System;
using Acr.UserDialogs;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torretec.Common.Formbuiler.CustomControls.Material;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicSignatureView : ContentView
    {
        /// <summary>
        /// The context passed in; it also becomes the binding context, so the string paths bound in
        /// the constructor resolve against it.
        /// </summary>
        readonly ITorretecFormBuilderContext MainContext;
        public static BindableProperty IsRequiredProperty = BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(DynamicSignatureView), false, BindingMode.OneWay);
        public static BindableProperty IsDisabledProperty = BindableProperty.Create(nameof(IsDisabled), typeof(bool), typeof(DynamicSignatureView), false, BindingMode.OneWay);
        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MaterialEditor), null, BindingMode.TwoWay);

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

        public DynamicSignatureView(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            MainContext = context;
            BindingContext = MainContext;

            TorretecControl = control;
            // The path comes from the control definition, so a drawn signature is written back to
            // whichever context property the definition names.
            signature.SetBinding(MaterialSignatureView.SignatureValueProperty, TorretecControl.BindingProperty, BindingMode.TwoWay);

            signature.Label = control.Text;
            // Applies the starting disabled state straight to the pad; the IsDisabled bindable
            // property itself stays at its default false.
            IsDisabledChange(control.IsDisabled ?? false);

              // Indexer path built from the id: an id of 7 gives ControlVisibility[7], so the
              // context can show or hide this field by key.
              this.SetBinding(IsVisibleProperty, "ControlVisibility[" + control.BindingControlId + "]", BindingMode.TwoWay);

            signature.SetBinding(BaseMaterialContentView.ValidationMessageProperty, control.ValidationMessageBindingProperty, BindingMode.TwoWay);
            IsRequired = control.IsRequired ?? false;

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

        public bool IsDisabled
        {
            get => (bool)GetValue(IsDisabledProperty);
            set
            {
                if (IsDisabled == value)
                    return;
                SetValue(IsDisabledProperty, value);
                // Pushes the new value to the pad only after it is stored; the equality check
                // above stops repeated assignments from toggling it again.
                IsDisabledChange(value);
                OnPropertyChanged(nameof(IsDisabled));
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;
                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        void IsDisabledChange(bool value)
        {
            signature.IsEnabled = !value;
        }
    }
}
