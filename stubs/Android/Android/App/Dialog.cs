// Stand-in for Android's Dialog: a window over the activity, shown and dismissed; Back cancels it when cancelable.
using System;
using Android.Device;
using Android.Views;

namespace Android.App
{
    /// <summary>A window over the activity.</summary>
    public class Dialog : Java.Lang.Object
    {
        internal Dialog()
        {
        }

        /// <summary>Raised when the dialog is cancelled (Back), not when a button closes it.</summary>
        public event EventHandler CancelEvent;

        internal bool Cancelable { get; set; } = true;

        internal View Content { get; set; }

        internal string Title { get; set; }

        internal string Message { get; set; }

        /// <summary>Shows the dialog on top of the screen.</summary>
        public void Show()
        {
            Screen.Open(this);
        }

        /// <summary>Closes the dialog.</summary>
        public void Dismiss()
        {
            Screen.Close(this);
        }

        /// <summary>Raises CancelEvent and closes the dialog.</summary>
        public void Cancel()
        {
            var cancel = CancelEvent;
            if (cancel != null)
            {
                cancel(this, EventArgs.Empty);
            }
            Dismiss();
        }
    }
}
