// Stand-in for Android's TextWatcher and Editable: listening to a text field's changes.
using Java.Lang;

namespace Android.Text
{
    /// <summary>Told of every change of a text field's text.</summary>
    public interface ITextWatcher
    {
        /// <summary>The text has changed to s.</summary>
        void AfterTextChanged(IEditable s);

        /// <summary>count characters of s from start are about to be replaced by after characters.</summary>
        void BeforeTextChanged(ICharSequence s, int start, int count, int after);

        /// <summary>count characters of s from start have just replaced before characters.</summary>
        void OnTextChanged(ICharSequence s, int start, int before, int count);
    }

    /// <summary>A text that can be edited.</summary>
    public interface IEditable : ICharSequence
    {
    }

    internal sealed class SpannableStringBuilder : Object, IEditable
    {
        public SpannableStringBuilder(string text)
            : base(text)
        {
        }
    }
}
