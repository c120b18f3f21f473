// Stand-in for Java's java.lang.Process: a started program, of which the app reads the output.
using System.IO;

namespace Java.Lang
{
    /// <summary>A program started by Runtime.Exec.</summary>
    public class Process : Object
    {
        internal Process(Stream output)
        {
            InputStream = output;
        }

        /// <summary>What the program writes to its standard output.</summary>
        public Stream InputStream { get; private set; }

        /// <summary>Ends the program and closes its output.</summary>
        public void Destroy()
        {
            InputStream.Dispose();
        }
    }
}
