/*
 * Code-behind for a map page without a navigation bar. Each time the binding context changes, it
 * colours selected shapes of detailedLayer with the app's AccentColor resource. It then fits the
 * map to the layer's best view, with the corners nudged by a small offset on Android.
 */
using FreshMvvm;
using Telerik.XamarinForms.Map;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WoundLocationPage : ContentPage
    {
        public WoundLocationPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Corners move by 0.01 on Android: latitudes outward, longitudes inward, so northwest
            // (45.0, 10.0) becomes (45.01, 10.01).
            double offsetm = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? .01 : 0;

            var bestView = detailedLayer.GetBestView();

            detailedLayer.SelectedShapeStyle = new Telerik.XamarinForms.Map.MapShapeStyle { FillColor = (Color)Application.Current.Resources["AccentColor"], StrokeWidth = 1, StrokeColor = Color.Black };

            Telerik.XamarinForms.ShapefileReader.Location topLeft = new Telerik.XamarinForms.ShapefileReader.Location(bestView.Northwest.Latitude + offsetm, bestView.Northwest.Longitude + offsetm);
            Telerik.XamarinForms.ShapefileReader.Location bottomRight = new Telerik.XamarinForms.ShapefileReader.Location(bestView.Southeast.Latitude - offsetm, bestView.Southeast.Longitude - offsetm);
            Telerik.XamarinForms.ShapefileReader.LocationRect customView = new Telerik.XamarinForms.ShapefileReader.LocationRect(topLeft, bottomRight);

            // Replaces the view with the adjusted rectangle.
            map.SetView(customView);
        }
    }
}
