// Stand-in for Java's java.io.Reader, text readers; BufferedReader and InputStreamReader are the ones the app uses.
using System.IO;

namespace Java.IO
{
    /// <summary>Reads characters.</summary>
    public abstract class Reader : Java.Lang.Object
    {
        internal TextReader Text { get; set; }

        /// <summary>Closes the reader and the stream it reads.</summary>
        public void Close()
        {
            Text.Dispose();
        }
    }

    /// <summary>Reads the characters of a byte stream (UTF-8).</summary>
    public class InputStreamReader : Reader
    {
        /// <summary>Reads from the stream.</summary>
        public InputStreamReader(Stream stream)
        {
            Text = new StreamReader(stream);
        }
    }

    /// <summary>Reads another reader's text line by line.</summary>
    public class BufferedReader : Reader
    {
        /// <summary>Reads from the given reader.</summary>
        public BufferedReader(Reader reader)
        {
            Text = reader.Text;
        }

        /// <summary>The next line without its end, or null at the end of the text.</summary>
        public string ReadLine()
        {
            return Text.ReadLine();
        }
    }
}
