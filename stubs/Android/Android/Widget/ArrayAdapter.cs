// Stand-in for Android's SpinnerAdapter and ArrayAdapter: a spinner's items, from a list.
using System.Collections.Generic;
using Android.Content;

namespace Android.Widget
{
    /// <summary>The items of a spinner.</summary>
    public interface ISpinnerAdapter
    {
        /// <summary>How many items there are.</summary>
        int Count { get; }

        /// <summary>The item at position.</summary>
        Java.Lang.Object GetItem(int position);
    }

    /// <summary>Items from a list, each shown as its ToString().</summary>
    public class ArrayAdapter<T> : Java.Lang.Object, ISpinnerAdapter
    {
        private readonly IList<T> objects;

        /// <summary>The items of the list, each shown in the layout textViewResourceId.</summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.objects = objects;
        }

        /// <summary>How many items there are.</summary>
        public int Count
        {
            get { return objects.Count; }
        }

        /// <summary>The item at position: itself when it is a Java object, else a Java object carrying it.</summary>
        public Java.Lang.Object GetItem(int position)
        {
            object item = objects[position];
            return item as Java.Lang.Object ?? new Java.Lang.Object(item);
        }

        /// <summary>The layout of the items in the drop-down list; the console lists items as text.</summary>
        public void SetDropDownViewResource(int resource)
        {
        }
    }
}
