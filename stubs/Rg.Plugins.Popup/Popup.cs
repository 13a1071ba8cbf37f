// Stand-in for Rg.Plugins.Popup's Popup: the plugin's start-up call.
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Android binds the popup renderer to the activity; headless nothing is drawn, so there is
        /// nothing to bind.
        /// </summary>
        public static void Init(object context)
        {
        }
    }
}
