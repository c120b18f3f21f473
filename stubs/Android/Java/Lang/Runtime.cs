// Stand-in for Java's java.lang.Runtime: runs the one program the app runs, logcat, over the stand-in's log.
using System.IO;
using System.Text;
using Android.Device;

namespace Java.Lang
{
    /// <summary>The app's running environment.</summary>
    public class Runtime : Object
    {
        private static readonly Runtime runtime = new Runtime();

        /// <summary>The runtime of this app.</summary>
        public static Runtime GetRuntime()
        {
            return runtime;
        }

        /// <summary>
        /// Runs a command line. Only <c>logcat</c> exists on this device: it prints every line the app has written to
        /// its console (the filter arguments are not applied) and ends.
        /// </summary>
        public Process Exec(string command)
        {
            if (!command.StartsWith("logcat"))
            {
                throw new IOException("Cannot run program \"" + command.Split(' ')[0] + "\": not found");
            }
            return new Process(new MemoryStream(Encoding.UTF8.GetBytes(Logcat.Dump())));
        }
    }
}
