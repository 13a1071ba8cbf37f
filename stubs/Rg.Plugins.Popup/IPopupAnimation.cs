// Stand-in for Rg.Plugins.Popup's popup animation contract.
namespace Rg.Plugins.Popup.Interfaces
{
    /// <summary>
    /// How a popup page moves in and out; headless nothing is drawn, so nothing plays it.
    /// </summary>
    public interface IPopupAnimation
    {
    }
}
