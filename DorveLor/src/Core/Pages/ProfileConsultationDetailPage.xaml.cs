/*
 * On iOS, each time the page appears, sizes a spacer box and lifts the close button to clear the
 * device's bottom safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileConsultationDetailPage : ContentPage
    {
        public ProfileConsultationDetailPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Other platforms keep their layout unchanged.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var safeAreaPadding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());

                // For a 34-point bottom inset and a corner radius of 20, the spacer height is 54.
                iosBoxview.HeightRequest = safeAreaPadding.Bottom + closeBtn.CornerRadius;
                closeBtn.Margin = new Thickness(0, 0, 0, safeAreaPadding.Bottom);
            }
        }

    }
}
