// Stand-in for FFImageLoading's transformation contract: what CachedImage.Transformations holds.
namespace FFImageLoading
{
    public interface ITransformation
    {
    }
}
