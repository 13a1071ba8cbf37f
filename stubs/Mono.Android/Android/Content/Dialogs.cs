// Stand-in for Mono.Android: dialog interfaces and click arguments.
using System;

namespace Android.Content
{
    /// <summary>
    /// This interface is empty here, while Android's DialogInterface declares cancel and dismiss.
    /// </summary>
    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Neutral = -3,
        Positive = -1,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}
