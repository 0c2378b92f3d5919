// Stand-in for FFImageLoading.Transformations.CircleTransformation: marks a CachedImage as cropped to a circle.
namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }
}
