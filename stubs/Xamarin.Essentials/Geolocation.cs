// Stands in for Xamarin.Essentials.Geolocation: the position is the one the host last set (none until then).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy { Best = 5 }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
    }

    public static class Geolocation
    {
        // Set by the host (or a test) to the device's position; null means no fix.
        public static Location CurrentLocation { get; set; }

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(CurrentLocation);
    }
}
