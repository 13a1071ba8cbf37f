// Stand-in for Rg.Plugins.Popup's MoveAnimationOptions: where a popup moves in from and out to.
namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right
    }
}
