// Stands in for FFImageLoading.Forms.Platform's Android CachedImageRenderer: Init readies the cached images; the headless
// device draws nothing, so there is no renderer to register.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool? FastRenderers { get; private set; }
        public static void Init(bool? enableFastRenderer) => FastRenderers = enableFastRenderer;
    }
}
