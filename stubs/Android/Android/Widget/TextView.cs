// Stand-in for Android's TextView, EditText, Button, CheckBox, ImageView and ImageButton: views that hold text (telling
// their text watchers of each change), can be pressed, or can be ticked.
using System.Collections.Generic;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    /// <summary>A view showing a text.</summary>
    public class TextView : View
    {
        private readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        private string text = "";

        /// <summary>The text; setting it tells the text watchers.</summary>
        public string Text
        {
            get { return text; }
            set
            {
                var old = text;
                var now = value ?? "";
                foreach (var watcher in watchers.ToArray())
                {
                    watcher.BeforeTextChanged(new SpannableStringBuilder(old), 0, old.Length, now.Length);
                }
                text = now;
                foreach (var watcher in watchers.ToArray())
                {
                    watcher.OnTextChanged(new SpannableStringBuilder(now), 0, old.Length, now.Length);
                }
                foreach (var watcher in watchers.ToArray())
                {
                    watcher.AfterTextChanged(new SpannableStringBuilder(now));
                }
            }
        }

        /// <summary>The android:hint shown while the text is empty.</summary>
        internal string Hint { get; set; }

        /// <summary>From now on the watcher is told of every change of the text.</summary>
        public void AddTextChangedListener(ITextWatcher watcher)
        {
            watchers.Add(watcher);
        }

        internal override string Describe()
        {
            return "\"" + Text + "\"" + (Text.Length == 0 && Hint != null ? " (" + Hint + ")" : "");
        }
    }

    /// <summary>A text field the user types into.</summary>
    public class EditText : TextView
    {
    }

    /// <summary>A button with a text.</summary>
    public class Button : TextView
    {
        internal override string Describe()
        {
            return "[" + Text + "]";
        }
    }

    /// <summary>A box the user ticks or clears by pressing it.</summary>
    public class CheckBox : Button
    {
        /// <summary>Whether the box is ticked.</summary>
        public bool Checked { get; set; }

        /// <summary>Ticks or clears the box, then raises Click.</summary>
        public override bool PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
            return true;
        }

        internal override string Describe()
        {
            return (Checked ? "[x] " : "[ ] ") + Text;
        }
    }

    /// <summary>A view showing a picture.</summary>
    public class ImageView : View
    {
    }

    /// <summary>A button showing a picture.</summary>
    public class ImageButton : ImageView
    {
    }
}
