// Stand-in for Android's AssetFileDescriptor: where an asset lies in its file.
using System.IO;

namespace Android.Content.Res
{
    /// <summary>An asset's file, offset and length.</summary>
    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
            Length = new FileInfo(path).Length;
        }

        /// <summary>The file holding the asset.</summary>
        public Java.IO.FileDescriptor FileDescriptor { get; private set; }

        /// <summary>Where the asset starts in the file: assets are whole files here.</summary>
        public long StartOffset
        {
            get { return 0; }
        }

        /// <summary>The asset's length in bytes.</summary>
        public long Length { get; private set; }
    }
}
