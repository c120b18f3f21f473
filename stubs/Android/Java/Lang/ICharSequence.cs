// Stand-in for Java's java.lang.CharSequence, a readable run of characters.
namespace Java.Lang
{
    /// <summary>A run of characters; its text is its ToString().</summary>
    public interface ICharSequence
    {
    }
}
