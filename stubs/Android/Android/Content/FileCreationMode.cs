// Stand-in for Android's file creation modes (Context.MODE_*).
namespace Android.Content
{
    /// <summary>Who may read a file the app creates.</summary>
    public enum FileCreationMode
    {
        /// <summary>Only this app.</summary>
        Private = 0
    }
}
