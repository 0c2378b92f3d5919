/*
 * Shows a popup whose content is put together by the caller from a TorretecControl. The caller
 * fills the three public stacks, sets HeaderText and TorretecControl, then calls InitControls.
 * InitControls adds those children to the stacks declared in the XAML and applies the PopupSetup
 * options on the UI thread. The close icon animates in as the page appears. Closing raises
 * OnClosePopup instead of dismissing the page, so a subscriber must remove it.
 */
using FFImageLoading.Transformations;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicPopupPage : PopupPage
    {
        /// <summary>
        /// Never assigned or read in this class.
        /// </summary>
        private ITorretecFormBuilderContext MainContext;        

        /// <summary>
        /// Source of PopupSetup and header text colour; InitControls and OnBackgroundClicked
        /// dereference it without a null check.
        /// </summary>
        public TorretecControl      TorretecControl ;
        /// <summary>
        /// Caller-built holder whose children InitControls adds to the XAML buttonStack; the same
        /// pattern holds for ControlStack and HeadingStack.
        /// </summary>
        public StackLayout          ButtonStack     = new StackLayout();        
        public StackLayout          ControlStack    = new StackLayout();
        public StackLayout          HeadingStack    = new StackLayout();
        private Color headerTextColor = Color.White;
        public event EventHandler OnClosePopup;
        private string headerText;
        public string HeaderText
        {
            get => headerText;
            set
            {
                // Ordinal comparison means assigning identical text raises no PropertyChanged.
                if (string.Equals(headerText, value, StringComparison.Ordinal))
                {
                    return;
                }

                headerText = value;
                OnPropertyChanged(nameof(HeaderText));
            }
        }

        public Color HeaderTextColor
        {
            get
            {
                return headerTextColor;
            }
            set
            {
                if (headerTextColor == value)
                {
                    return;
                }

                headerTextColor = value;
                OnPropertyChanged(nameof(HeaderTextColor));
            }
        }

        public DynamicPopupPage()
        {
            InitializeComponent();
        }

        public void InitControls()
        {
            // Work is queued on the UI thread, so this returns before the views are filled.
            // TorretecControl, the three public stacks and HeaderText must be set beforehand, and
            // TorretecControl must not be null.
            Device.BeginInvokeOnMainThread(() =>
            {
                // With no PopupSetup, the close button, overlay colour and margin keep their XAML
                // defaults.
                if (TorretecControl.PopupSetup != null)
                {
                    // Configure the Close Popup Button
                    if (TorretecControl.PopupSetup.ShowCloseButton)
                    {
                        closeContentView.IsVisible = true;
                        CloseWhenBackgroundIsClicked = true;
                    }

                    if (TorretecControl.PopupSetup.OverlayBackgroundColor != null)
                    {
                        // The nullable Color is cast only after the null check, so the cast cannot
                        // throw here.
                        BackgroundColor = (Color)TorretecControl.PopupSetup.OverlayBackgroundColor;
                    }

                    if (TorretecControl.PopupSetup.Margin != null)
                    {
                        FrameContainer.Margin = (Thickness)TorretecControl.PopupSetup.Margin;
                    }
                }

                // ToList takes a snapshot, so the loop does not enumerate the source collection
                // while its views are being added to another layout.
                foreach (var item in ButtonStack.Children.ToList())
                {
                    buttonStack.Children.Add(item);
                }

                foreach (var item in ControlStack.Children.ToList())
                {
                    controlStack.Children.Add(item);
                }

                foreach (var item in HeadingStack.Children.ToList())
                {
                    headingStack.Children.Add(item);
                }

                // Only the background colour is carried over from HeadingStack, not its other
                // layout properties.
                headingStack.BackgroundColor = HeadingStack.BackgroundColor;

                lblHeader.Text = HeaderText;

                if(!string.IsNullOrEmpty(TorretecControl.TextColor))
                {
                    // Expects a hex string such as "#FF0000"; an empty or null value keeps the
                    // label's current colour.
                    lblHeader.TextColor = Color.FromHex(TorretecControl.TextColor);
                }
            });
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();

            // -1 clears any fixed height, so the frame sizes to its content each time it appears.
            FrameContainer.HeightRequest = -1;

            if (!IsAnimationEnabled)
            {
                CloseImage.Rotation = 0;
                CloseImage.Scale = 1;
                CloseImage.Opacity = 1;
            }
            else
            {
                // Start pose for the entrance animation: tilted 30 degrees, 30% size and
                // invisible.
                CloseImage.Rotation = 30;
                CloseImage.Scale = 0.30;
                CloseImage.Opacity = 0;
            }

        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            if (!IsAnimationEnabled)
            {
                return;
            }

            // The three 250 ms animations run in parallel, so the icon reaches rotation 0, scale 1
            // and full opacity together after about 250 ms.
            await Task.WhenAll(new List<Task<bool>>
            {
                CloseImage.FadeTo(1, length: 250),
                CloseImage.ScaleTo(1, length: 250, easing: Easing.SpringOut),
                CloseImage.RotateTo(0, length: 250)
            });
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        protected override bool OnBackgroundClicked()
        {
            // Background taps close only when the close button is configured.
            if (TorretecControl.PopupSetup != null && TorretecControl.PopupSetup.ShowCloseButton)
            {
                CloseAllPopup();
            }

            // Returning false keeps the plugin from dismissing the page itself; closing is left to
            // the OnClosePopup subscriber.
            return false;
        }

        private async void CloseAllPopup()
        {
            // Passes null as EventArgs, so handlers must not read e.
            OnClosePopup?.Invoke(this, null);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the popup stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Prevent hardware back button.
            return true;
        }
    }
}
