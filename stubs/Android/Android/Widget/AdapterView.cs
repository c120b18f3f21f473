// Stand-in for Android's AdapterView and Spinner: a list of items (from an adapter) of which one is selected; a spinner
// selects its first item when given items, and tells its listener of each SetSelection.
using System.Linq;
using Android.Views;

namespace Android.Widget
{
    /// <summary>A view over a list of items.</summary>
    public abstract class AdapterView : ViewGroup
    {
        /// <summary>Told when the selected item changes.</summary>
        public IOnItemSelectedListener OnItemSelectedListener { get; set; }

        /// <summary>Listens to the selection of an AdapterView.</summary>
        public interface IOnItemSelectedListener
        {
            /// <summary>The item at position (with that id) of parent was selected.</summary>
            void OnItemSelected(AdapterView parent, View view, int position, long id);

            /// <summary>The selection of parent became empty.</summary>
            void OnNothingSelected(AdapterView parent);
        }
    }

    /// <summary>A drop-down list showing its selected item.</summary>
    public class Spinner : AdapterView
    {
        private ISpinnerAdapter adapter;
        private int position = -1;

        /// <summary>The items; when there are any, the first is selected.</summary>
        public ISpinnerAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                position = adapter != null && adapter.Count > 0 ? 0 : -1;
            }
        }

        /// <summary>The title of the drop-down list.</summary>
        public string Prompt { get; set; }

        /// <summary>The selected item, or null.</summary>
        public Java.Lang.Object SelectedItem
        {
            get { return position == -1 ? null : adapter.GetItem(position); }
        }

        /// <summary>Selects the item at position (none when out of the list) and tells the listener.</summary>
        public void SetSelection(int position)
        {
            this.position = adapter != null && position >= 0 && position < adapter.Count ? position : -1;
            var listener = OnItemSelectedListener;
            if (listener != null && this.position != -1)
            {
                listener.OnItemSelected(this, null, this.position, this.position);
            }
            else if (listener != null)
            {
                listener.OnNothingSelected(this);
            }
        }

        internal int Count
        {
            get { return adapter == null ? 0 : adapter.Count; }
        }

        internal override string Describe()
        {
            var items = Count <= 12 ? ": " + string.Join(" | ", Enumerable.Range(0, Count).Select(i => i + " " + adapter.GetItem(i))) : "";
            return "\"" + SelectedItem + "\" (item " + position + " of " + Count + ")" + items;
        }
    }
}
