using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// Used only to invoke XCT.Init upon app startup.
    /// </summary>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Calling XCT.Init keeps the toolkit assembly referenced and initialized at startup.
        /// </summary>
        public void CallInit() => XCT.Init();
    }
}
