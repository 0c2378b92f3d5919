/*
 * Builds the consultation page from compiled XAML and, on iOS only, each time the page appears,
 * sizes a filler box and lifts the save button by the bottom safe-area inset.
 */
namespace DorveLor.Core.Pages
{
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddConsultationPage : ContentPage
    {
        public AddConsultationPage()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == "iOS")
            {
                var result = On<iOS>().SafeAreaInsets();
                // For example, an inset of 34 and a corner radius of 20 give a height of 54, so
                // the box rises 20 above the button's raised bottom edge.
                this.iosBoxview.HeightRequest = result.Bottom + this.saveConsultationButton.CornerRadius;
                this.saveConsultationButton.Margin = new Thickness(0d, 0d, 0d, result.Bottom);
            }
        }
    }
}
