// Stand-in for Android's View and ViewGroup: the parts of a screen, found by id, that raise Click when pressed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Views
{
    /// <summary>A part of the screen.</summary>
    public class View : Java.Lang.Object
    {
        /// <summary>Raised when the view is pressed.</summary>
        public event EventHandler Click;

        /// <summary>The view's id, from its layout's android:id; -1 for none.</summary>
        public int Id { get; set; } = -1;

        /// <summary>The name of the view's id (what the console calls it).</summary>
        internal string IdName { get; set; }

        /// <summary>The name of the layout this view was inflated from, for its root.</summary>
        internal string LayoutName { get; set; }

        /// <summary>The view's android:contentDescription.</summary>
        internal string ContentDescription { get; set; }

        /// <summary>This view or the one inside it with that id, or null.</summary>
        public View FindViewById(int id)
        {
            return id == -1 ? null : Tree().FirstOrDefault(v => v.Id == id);
        }

        /// <summary>This view or the one inside it with that id, as T, or null.</summary>
        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        /// <summary>Presses the view: raises Click; returns whether anything listened.</summary>
        public virtual bool PerformClick()
        {
            var click = Click;
            if (click == null)
            {
                return false;
            }
            click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>This view and every view inside it.</summary>
        internal virtual IEnumerable<View> Tree()
        {
            yield return this;
        }

        /// <summary>What the screen shows of the view, or null for nothing.</summary>
        internal virtual string Describe()
        {
            return IdName == null && ContentDescription == null ? null : "[" + ContentDescription + "]";
        }
    }

    /// <summary>A view holding other views.</summary>
    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        internal override IEnumerable<View> Tree()
        {
            yield return this;
            foreach (var view in Children.SelectMany(c => c.Tree()))
            {
                yield return view;
            }
        }

        internal override string Describe()
        {
            return null;
        }
    }
}
