// Stand-in for Android's Toast: a short message over the screen, here printed.
using System;
using Android.Content;

namespace Android.Widget
{
    /// <summary>How long a toast shows.</summary>
    public enum ToastLength
    {
        /// <summary>About two seconds.</summary>
        Short = 0,

        /// <summary>About three and a half seconds.</summary>
        Long = 1
    }

    /// <summary>A short message over the screen.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>A toast with the text.</summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        /// <summary>Shows the message (prints it).</summary>
        public void Show()
        {
            Console.WriteLine("[toast] " + text);
        }
    }
}
