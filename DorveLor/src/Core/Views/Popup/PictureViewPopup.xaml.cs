/*
 * Shows a popup whose close icon and image container start shrunk, faded and tilted, then spring
 * back to full size once the appearing animation ends; with animation disabled they start in their
 * final state. Tapping the close button, tapping the background or pressing back pops every open
 * popup.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Views.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PictureViewPopup : PopupPage
    {

        public PictureViewPopup()
        {
            InitializeComponent();

        }

        protected override void OnAppearingAnimationBegin()
        {

            base.OnAppearingAnimationBegin();
            // A height request of -1 drops any fixed height, so the frame sizes to its content.
            FrameContainer.HeightRequest = -1;
            if (IsAnimationEnabled == false)
            {
                CloseImage.Rotation = 0;
                CloseImage.Scale = 1;
                CloseImage.Opacity = 1;

                ImageContainer.Scale = 1;
                ImageContainer.Opacity = 1;
            }
            else
            {


                // OnAppearingAnimationEndAsync animates these start values back to rotation 0,
                // scale 1 and opacity 1.
                CloseImage.Rotation = 30;
                CloseImage.Scale = 0.3;
                CloseImage.Opacity = 0;

                ImageContainer.Scale = 0.3;
                ImageContainer.Opacity = 0;


            }
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            // Without animation the start state is already final, so there is nothing to animate.
            if (IsAnimationEnabled == false) return;
            uint translateLength = 400;

            // All five 250 ms animations run in parallel, so the page finishes appearing after
            // about 250 ms.
            await Task.WhenAll(
                CloseImage.FadeTo(1, 250),
                CloseImage.ScaleTo(1, 250, Easing.SpringOut),
                CloseImage.RotateTo(0, 250),

                ImageContainer.ScaleTo(1, 250),
                ImageContainer.FadeTo(1, 250)
                );



        }
        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }
        protected override bool OnBackgroundClicked()
        {
            CloseAllPopup();

            // Returning false means the base page does not try to close the popup a second time.
            return false;
        }

        async void CloseAllPopup()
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

            // Returning true marks the back press as handled, so the platform does not also
            // navigate back.
            return true;
        }
    }
}
