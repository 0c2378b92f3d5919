/*
 * A popup page that closes every open popup when its close image is tapped, the background is
 * clicked, the back button is pressed, or an "ItemSelected" message arrives. The message
 * subscription exists only while the page is on screen, added on appearing and removed on
 * disappearing. With animation enabled, the close image starts rotated, shrunk and invisible, then
 * animates back to rest.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomActionDialogPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public CustomActionDialogPopup()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The bool payload is ignored; any matching message pops all popups.
            Xamarin.Forms.MessagingCenter.Instance.Subscribe<string, bool>(
            "CustomActionDialogPopupModel",
            "ItemSelected",
            async (obj, input) => await Navigation.PopAllPopupAsync());
        }

        protected override void OnDisappearing()
        {
            Xamarin.Forms.MessagingCenter.Instance.Unsubscribe<string, bool>(
            "CustomActionDialogPopupModel",
            "ItemSelected");

            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();

            // A value of -1 lets layout size the frame from its content.
            FrameContainer.HeightRequest = -1;
            if (IsAnimationEnabled)
            {
                // This start state is what the animations at the end of appearing undo.
                CloseImage.Rotation = 30;
                CloseImage.Scale = .3;
                CloseImage.Opacity = 0;
            }
            else
            {
                CloseImage.Rotation = 0;
                CloseImage.Scale = 1;
                CloseImage.Opacity = 1;
            }
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            // Without animation, the image already got its final values when the appearing
            // animation began.
            if (!IsAnimationEnabled)
            {
                return;
            }

            // All three 250 ms animations run together.
            await Task.WhenAll(
                CloseImage.FadeTo(1, 250),
                CloseImage.ScaleTo(1, 250, Easing.SpringOut),
                CloseImage.RotateTo(0, 250));
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        protected override bool OnBackgroundClicked()
        {
            CloseAllPopup();
            return false;
        }

        private async void CloseAllPopup()
        {
            await Navigation.PopAllPopupAsync();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override bool OnBackButtonPressed()
        {
            CloseAllPopup();
            // Returning true marks the back press as handled.
            return true;
        }
    }
}
