// Stand-in for Xamarin Community Toolkit's XCT: the toolkit's start-up call.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>
        /// Called at start-up so the toolkit assembly is loaded; the stand-in needs nothing more.
        /// </summary>
        public static void Init()
        {
        }
    }
}
