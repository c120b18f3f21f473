// Part of the stand-in device (no Android API): its touch screen, worked from the console. Each line typed acts on
// the activity or dialog on top of the screen:
//   <id>=<text>    fills a text field; picks a spinner item (by number or by text); ticks (true) or clears a box
//   click <name>   presses the view with that id, or the dialog button named positive/negative, by its string's
//                  name or by its text (e.g. "click ok"); pressing a box ticks or clears it
//   back           the Back key: cancels a cancelable dialog, or ends an activity
//   show           prints the one on top again
// and two act on the game's window (WindowInput):
//   key <name>     presses and releases that key (e.g. "key S", "key Escape")
//   tap <x> <y>    touches the window at that pixel (from its top-left corner)
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Android.Device
{
    /// <summary>Reads the user's input for the screen from the console.</summary>
    public static class Keyboard
    {
        private const string Help = "[keyboard] type <id>=<text or item>, click <id or button>, back, show; on the game's window: key <name>, tap <x> <y>";

        /// <summary>Starts reading the console's lines in the background.</summary>
        public static void Start()
        {
            new Thread(Read) { IsBackground = true, Name = "Keyboard" }.Start();
        }

        private static void Read()
        {
            Console.WriteLine(Help);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                try
                {
                    Execute(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("[keyboard] " + e);
                }
            }
        }

        /// <summary>Acts on the one typed line.</summary>
        internal static void Execute(string line)
        {
            var top = Screen.Top;
            var equals = line.IndexOf('=');
            if (line.Length == 0)
            {
                return;
            }
            if (line.StartsWith("key "))
            {
                WindowInput.Key(line.Substring(4).Trim());
            }
            else if (line.StartsWith("tap "))
            {
                var xy = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                WindowInput.Tap(int.Parse(xy[1]), int.Parse(xy[2]));
            }
            else if (top == null)
            {
                Console.WriteLine("[keyboard] nothing is on the screen");
            }
            else if (line == "show")
            {
                Screen.Print(top);
            }
            else if (line == "back")
            {
                Back(top);
            }
            else if (line.StartsWith("click "))
            {
                Click(top, line.Substring(6).Trim());
            }
            else if (equals > 0)
            {
                Set(top, line.Substring(0, equals).Trim(), line.Substring(equals + 1));
            }
            else
            {
                Console.WriteLine(Help);
            }
        }

        private static void Back(object top)
        {
            var dialog = top as Dialog;
            if (dialog != null && dialog.Cancelable)
            {
                dialog.Cancel();
            }
            else if (dialog != null)
            {
                Console.WriteLine("[keyboard] this dialog closes only by its buttons");
            }
            else if (top is Microsoft.Xna.Framework.AndroidGameActivity)
            {
                Console.WriteLine("[keyboard] the game takes Back in its own window (Escape)");
            }
            else
            {
                ((Activity)top).Finish();
            }
        }

        private static void Click(object top, string name)
        {
            var view = Screen.Views(top).FirstOrDefault(v => Is(v.IdName, name));
            var alert = top as AlertDialog;
            var button = alert == null ? null : alert.Buttons.FirstOrDefault(b => Is(b.Name, name) || Is(b.StringName, name) || Is(b.Text, name));
            view = view ?? (button == null ? Screen.Views(top).OfType<Button>().FirstOrDefault(b => Is(b.Text, name)) : null);
            if (view != null)
            {
                view.PerformClick();
            }
            else if (button != null)
            {
                button.Press();
            }
            else
            {
                Console.WriteLine("[keyboard] nothing named " + name + " on " + top.GetType().Name);
            }
        }

        private static void Set(object top, string name, string value)
        {
            var view = Screen.Views(top).FirstOrDefault(v => Is(v.IdName, name));
            var spinner = view as Spinner;
            var checkBox = view as CheckBox;
            var textView = view as TextView;
            if (spinner != null)
            {
                int position;
                if (!int.TryParse(value, out position))
                {
                    var items = Enumerable.Range(0, spinner.Count).Select(i => spinner.Adapter.GetItem(i).ToString()).ToList();
                    position = items.FindIndex(i => Is(i, value));
                    position = position != -1 ? position : items.FindIndex(i => i.StartsWith(value, StringComparison.OrdinalIgnoreCase));
                }
                if (position < 0 || position >= spinner.Count)
                {
                    Console.WriteLine("[keyboard] " + name + " has no item " + value);
                    return;
                }
                spinner.SetSelection(position);
            }
            else if (checkBox != null)
            {
                checkBox.Checked = new[] { "true", "1", "yes", "on", "x" }.Contains(value.Trim().ToLowerInvariant());
            }
            else if (textView != null)
            {
                textView.Text = value;
            }
            else
            {
                Console.WriteLine("[keyboard] no field named " + name + " on " + top.GetType().Name);
                return;
            }
            Console.WriteLine("[keyboard] " + view.IdName + " " + view.Describe());
        }

        private static bool Is(string text, string name)
        {
            return string.Equals(text, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
