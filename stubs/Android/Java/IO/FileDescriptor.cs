// Stand-in for Java's java.io.FileDescriptor: an open file, here named by its path.
namespace Java.IO
{
    /// <summary>A file handed to a reader such as MediaPlayer.</summary>
    public class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }
    }
}
