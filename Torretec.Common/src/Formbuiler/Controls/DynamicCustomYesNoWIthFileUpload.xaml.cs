/*
 * Builds a form row that pairs a picker, whose choices come from the control's lookup texts, with
 * a stack of nested controls. The constructor decides what goes into that stack, wires two-way
 * bindings to the shared form context, and then applies optional colors on the main thread.
 * Inner-control visibility is kept in the context's ControlVisibility dictionary, which this row's
 * own IsVisible also binds to by control id. MainStack, DynamicImageGallery and TorretecControl
 * raise change notifications only when their value actually changes.
 */
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.Formbuiler.CustomControls.Material;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torretec.Common.FormBuilder.Interfaces;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicCustomYesNoWIthFileUpload : ContentView
    {
        /// <summary>
        /// Form context kept for this view's lifetime; it is also the BindingContext, so every
        /// binding path below is resolved against it.
        /// </summary>
        ITorretecFormBuilderContext MainContext;
        public DynamicCustomYesNoWIthFileUpload(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();
            // Must come before the bindings set further down, since their paths such as
            // ControlVisibility[id] are looked up on this object.
            BindingContext = MainContext = context;
            // Picker items are only the display texts of the lookups, in their original order.
            txtEntry.ItemsSource = control.ControlLookups.Select(o => o.DisplayText).ToList();
            MainStack = mainStack;

            // When any inner control is an image gallery, only the first gallery is shown and the
            // other inner controls are not added; the true, true arguments are passed straight to
            // the gallery.
            if (control.InnerControls != null && control.InnerControls.FirstOrDefault(o => o.ControlType == TorretecControlType.ImageGallery) != null)
            {
                DynamicImageGallery = new DynamicImageGallery(control.InnerControls.FirstOrDefault(o => o.ControlType == TorretecControlType.ImageGallery), context, true, true);
                DynamicImageGallery.HorizontalOptions = LayoutOptions.CenterAndExpand;
                ControlStack.Children.Add(DynamicImageGallery);
            }
            else
            {
                if (control.InnerControls != null)
                {
                    foreach (var item in control.InnerControls)
                    {
                        // Each inner control gets a visibility entry defaulting to visible before
                        // it is built, so its own IsVisible binding finds a key; an existing
                        // entry, possibly already false, is left untouched.
                        if (!context.ControlVisibility.ContainsKey(item.BindingControlId))
                        {
                            context.ControlVisibility.Add(item.BindingControlId, true);
                        }

                        var innercontrol = ControlFactory.GetFormControl(item, context);
                        ControlStack.Children.Add(innercontrol);
                    }
                }
            }

            // The picker's checked state is written back to the property named by BindingProperty
            // on the context.
            txtEntry.SetBinding(MaterialButtonPicker.IsCheckedProperty, control.BindingProperty, mode: BindingMode.TwoWay);
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]", mode: BindingMode.TwoWay);
            txtEntry.Label = control.Text;
            txtEntry.SetBinding(BaseMaterialContentView.ValidationMessageProperty, control.ValidationMessageBindingProperty, mode: BindingMode.TwoWay);
            TorretecControl = control;

            // Colors are applied later on the UI thread. An empty string or null skips a color,
            // and any exception while parsing or assigning it is swallowed, so the control keeps
            // its existing color.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!String.IsNullOrEmpty(control.TextColor))
                {
                    try
                    {
                        var LabelColor = Color.FromHex(control.TextColor);
                        this.txtEntry.TextLabel.TextColor = LabelColor;
                    }
                    catch (Exception)
                    {
                    }
                }

                if (!String.IsNullOrEmpty(control.BackgroundColor))
                {
                    try
                    {
                        var BackgroundColor = Color.FromHex(control.BackgroundColor);
                        this.txtEntry.PublicMainStack.BackgroundColor = BackgroundColor;
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }
        /// <summary>
        /// Exposes the inner stack from the XAML so callers can reach it; assigned once in the
        /// constructor.
        /// </summary>
        public StackLayout MainStack
        {
            get { return mainStackLayout; }
            set
            {
                if (object.Equals(mainStackLayout, value))
                {
                    return;
                }
                
                mainStackLayout = value;
                OnPropertyChanged(nameof(MainStack));
            }
        }
        StackLayout mainStackLayout;
        public DynamicImageGallery DynamicImageGallery
        {
            get { return dynamicImageGallery; }
            set
            {
                if (object.Equals(dynamicImageGallery, value))
                {
                    return;
                }

                dynamicImageGallery = value;
                OnPropertyChanged(nameof(DynamicImageGallery));
            }
        }
        DynamicImageGallery dynamicImageGallery;
        /// <summary>
        /// The source definition this row was built from, stored after all bindings are in place.
        /// </summary>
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
BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicEntry), false, BindingMode.OneWay, null, isrequiredChanged);

        static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
        {

        }

        /// <summary>
        /// The setter returns early on an unchanged value, so no extra change notification is
        /// raised.
        /// </summary>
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
    }
}
