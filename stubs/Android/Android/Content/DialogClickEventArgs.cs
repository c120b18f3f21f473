// Stand-in for Xamarin's DialogClickEventArgs: which button of a dialog was pressed.
using System;

namespace Android.Content
{
    /// <summary>The pressed button of a dialog.</summary>
    public class DialogClickEventArgs : EventArgs
    {
        /// <summary>which: -1 for the positive button, -2 for the negative one.</summary>
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        /// <summary>-1 for the positive button, -2 for the negative one.</summary>
        public int Which { get; private set; }
    }
}
