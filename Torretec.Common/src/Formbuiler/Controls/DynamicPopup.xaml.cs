/*
 * Builds a popup page from a form-builder control's inner controls and shows or hides it according
 * to a visibility flag in the shared form context. The constructor queues all of its setup on the
 * main thread. That setup binds IsPopupOpen two-way to the context's ControlVisibility entry for
 * the control, fills the page with the controls made by ControlFactory, and makes the page's
 * buttons and close event set IsPopupOpen to false. The IsPopupOpen change callback then pushes or
 * pops the page through Rg.Plugins.Popup's PopupNavigation, using PopupOpened to remember whether
 * an open was handled.
 */
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicPopup : ContentView
    {
        /// <summary>
        /// Shared with every inner control built below; the IsPopupOpen callback reads its
        /// ReloadPending flag before opening.
        /// </summary>
        ITorretecFormBuilderContext MainContext;
        /// <summary>
        /// Set to true when an open request is handled and back to false on close, so a false value
        /// only pops the page after an open.
        /// </summary>
        bool popupOpened;
        public bool PopupOpened
        {
            get => popupOpened; set
            {
                if (popupOpened != value)
                {
                    popupOpened = value;
                    OnPropertyChanged(nameof(PopupOpened));
                }
            }
        }
        public CustomControls.Material.MaterialEntry txtEntryControl;
        public DynamicPopupPage PagePopup;
        string popupHeader = "";

        public DynamicPopup(TorretecControl torretecControl, ITorretecFormBuilderContext context)
        {
            // Everything runs in a queued main-thread action, so MainContext, PagePopup and the
            // binding stay unset until that action runs.
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                InitializeComponent();
                MainContext = context;
                BindingContext = MainContext;
                TorretecControl = torretecControl;
                PagePopup = new DynamicPopupPage();
                PagePopup.HeaderText = torretecControl.Text;
                PagePopup.TorretecControl = torretecControl;
                PagePopup.BindingContext = MainContext;
                // The path indexes ControlVisibility by BindingControlId, so id "A" gives
                // "ControlVisibility[A]". TwoWay mode writes a close back into that entry.
                this.SetBinding(IsPopupOpenProperty, "ControlVisibility[" + torretecControl.BindingControlId + "]", BindingMode.TwoWay);

                if (torretecControl.PopupSetup != null)
                    PagePopup.HeadingStack.BackgroundColor = torretecControl.PopupSetup.HeaderBackgroundColor;
                // A null IsRequired counts as not required.
                this.IsRequired = torretecControl.IsRequired ?? false;

                // Non-button controls are added first, in InnerControls order. Buttons go to a
                // separate stack in the next loop.
                foreach (var c in TorretecControl.InnerControls.Where(o => o.ControlType != TorretecControlType.Button))
                {
                    // A missing visibility entry defaults to visible. An existing entry keeps its
                    // value.
                    if (!MainContext.ControlVisibility.ContainsKey(c.BindingControlId))
                        MainContext.ControlVisibility.Add(c.BindingControlId, true);
                    var v = ControlFactory.GetFormControl(c, MainContext);
                    PagePopup.ControlStack.Children.Add(v);
                }

                foreach (var c in TorretecControl.InnerControls.Where(o => o.ControlType == TorretecControlType.Button))
                {
                    if (!MainContext.ControlVisibility.ContainsKey(c.BindingControlId))
                        MainContext.ControlVisibility.Add(c.BindingControlId, true);

                    // Buttons without an action list get an empty list, so the closing action
                    // below can always be appended.
                    if (c.Actions == null)
                        c.Actions = new System.Collections.Generic.List<Func<TorretecControl, ITorretecFormBuilderContext, bool>>();

                    // Appended at the end of the button's existing actions. It closes the popup by
                    // clearing IsPopupOpen and returns true.
                    c.Actions.Add(new Func<TorretecControl, ITorretecFormBuilderContext, bool>((con, cont) =>
                    {
                        IsPopupOpen = false;
                        return true;
                    }));

                    var v = ControlFactory.GetFormControl(c, MainContext);
                    PagePopup.ButtonStack.Children.Add(v);

                }

                PagePopup.InitControls();

                // Routing the close through IsPopupOpen lets the two-way binding write false back
                // to the context.
                PagePopup.OnClosePopup += ((s, e) =>
                {
                    IsPopupOpen = false;
                });
            }));
        }

        TorretecControl torretecControl;
        public TorretecControl TorretecControl
        {
            get => torretecControl; set
            {
                // Change notification is raised only when the new value is not equal to the
                // current one.
                if (!Equals(torretecControl, value))
                {
                    torretecControl = value;
                    OnPropertyChanged(nameof(TorretecControl));
                }
            }
        }

        /// <summary>
        /// Declared with one-way default, but the constructor binds it with TwoWay.
        /// </summary>
        public static BindableProperty IsPopupOpenProperty =
        BindableProperty.Create("IsPopupOpen", typeof(bool), typeof(DynamicPopup), false, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            // On true, when no reload is pending: if the page is already in PopupStack, every
            // popup is popped without animation; otherwise the page is pushed with animation,
            // since showAnim is still true there.
            if ((bool)newValue)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var control = (DynamicPopup)bindable;
                    if (!control.MainContext.ReloadPending)
                    {
                        control.PopupOpened = true;
                        var showAnim = true;
                        if (PopupNavigation.Instance.PopupStack.Any(o => o == control.PagePopup))
                        {
                            showAnim = false;
                            await PopupNavigation.Instance.PopAllAsync(false);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(control.PagePopup, showAnim);
                        }
                    }
                });
            }
            else
            {
                // On false, nothing happens unless an open was handled. Then PopAllAsync removes
                // every popup on the stack, not only this page, with animation.
                var control = (DynamicPopup)bindable;
                if (control.PopupOpened)
                {
                    control.PopupOpened = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (PopupNavigation.Instance.PopupStack.Any(o => o == control.PagePopup))
                        {
                            await PopupNavigation.Instance.PopAllAsync(true);
                        }
                    });
                }
            }
        });
        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set
            {
                // Comparing first skips SetValue for an unchanged value. A real change raises
                // OnPropertyChanged in addition to the bindable property's own notification.
                if (IsPopupOpen != value)
                {
                    SetValue(IsPopupOpenProperty, value);
                    OnPropertyChanged(nameof(IsPopupOpen));
                }
            }
        }

        /// <summary>
        /// Defaults to false. Nothing in this class sets it.
        /// </summary>
        public static BindableProperty IsDisabledProperty =
            BindableProperty.Create("IsDisabled", typeof(bool), typeof(DynamicEntry), false, BindingMode.OneWay);
        public bool IsDisabled
        {
            get { return (bool)GetValue(IsDisabledProperty); }
            set
            {
                if (IsDisabled != value)
                {
                    SetValue(IsDisabledProperty, value);
                    OnPropertyChanged(nameof(IsDisabled));
                }
            }
        }

        #region IsRequired
        /// <summary>
        /// Set by the constructor from the control's IsRequired.
        /// </summary>
        public static BindableProperty IsRequiredProperty =
            BindableProperty.Create("IsRequired", typeof(bool), typeof(DynamicEntry), false, BindingMode.OneWay);
        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set
            {
                if (IsRequired != value)
                {
                    SetValue(IsRequiredProperty, value);
                    OnPropertyChanged(nameof(IsRequired));
                }
            }
        }
        #endregion
    }
}
