// Part of the stand-in device (no Android API): its screen. The shown activities and dialogs lie on top of one another;
// each one shown is printed to the console with its views and buttons, named as the keyboard addresses them.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;

namespace Android.Device
{
    /// <summary>The activities and dialogs on the screen, the last on top.</summary>
    public static class Screen
    {
        private static readonly List<object> windows = new List<object>();

        internal static object Top
        {
            get { lock (windows) return windows.LastOrDefault(); }
        }

        internal static Activity TopActivity
        {
            get { lock (windows) return windows.OfType<Activity>().LastOrDefault(); }
        }

        /// <summary>Puts the activity or dialog on top and prints it.</summary>
        internal static void Open(object window)
        {
            lock (windows)
            {
                if (windows.Contains(window))
                {
                    return;
                }
                windows.Add(window);
            }
            Print(window);
        }

        /// <summary>Takes the activity or dialog off the screen.</summary>
        internal static void Close(object window)
        {
            object top;
            lock (windows)
            {
                if (!windows.Remove(window))
                {
                    return;
                }
                top = windows.LastOrDefault();
            }
            System.Console.WriteLine("[screen] closed " + Title(window) + (top != null ? "; on top: " + Title(top) : ""));
        }

        internal static IEnumerable<View> Views(object window)
        {
            var content = window is Dialog ? ((Dialog)window).Content : ((Activity)window).Content;
            return content == null ? Enumerable.Empty<View>() : content.Tree();
        }

        /// <summary>Prints the window's title, message, views and buttons.</summary>
        internal static void Print(object window)
        {
            var text = new StringBuilder("[screen] ---- " + Title(window) + " ----\n");
            var dialog = window as Dialog;
            if (dialog != null && dialog.Message != null)
            {
                text.Append("  " + dialog.Message + "\n");
            }
            foreach (var view in Views(window))
            {
                var shown = view.Describe();
                if (shown != null)
                {
                    text.Append("  " + (view.IdName ?? "-").PadRight(28) + " " + view.GetType().Name.PadRight(12) + " " + shown + "\n");
                }
            }
            var alert = window as AlertDialog;
            if (alert != null)
            {
                foreach (var button in alert.Buttons)
                {
                    text.Append("  " + button.Name.PadRight(28) + " " + "Button".PadRight(12) + " [" + button.Text + "]\n");
                }
            }
            System.Console.Write(text.ToString());
        }

        private static string Title(object window)
        {
            var dialog = window as Dialog;
            if (dialog == null)
            {
                return window.GetType().Name;
            }
            return (dialog.Title ?? (dialog.Content != null ? dialog.Content.LayoutName : null) ?? "") + " (dialog)";
        }
    }
}
