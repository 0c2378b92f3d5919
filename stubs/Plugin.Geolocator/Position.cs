// Stands in for Xam.Plugin.Geolocator: the Position type the app stores beside its photos.
namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
    }
}

namespace Plugin.Geolocator
{
    // The app imports this namespace; it calls nothing in it.
    static class CrossGeolocator
    {
    }
}
