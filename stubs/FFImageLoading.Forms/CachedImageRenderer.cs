// Stand-in for FFImageLoading.Forms.Platform.CachedImageRenderer: CachedImage is a plain Forms Image here, so there is no renderer to register.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
    }
}
