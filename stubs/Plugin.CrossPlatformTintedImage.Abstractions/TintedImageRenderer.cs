// Stand-in for Plugin.CrossPlatformTintedImage's Android renderer: the start-up call that keeps it linked.
namespace Plugin.CrossPlatformTintedImage.Android
{
    public static class TintedImageRenderer
    {
        /// <summary>
        /// On Android this keeps the renderer from being linked away; headless nothing is drawn,
        /// so there is no renderer to keep.
        /// </summary>
        public static void Init()
        {
        }
    }
}
