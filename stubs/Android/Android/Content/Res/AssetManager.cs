// Stand-in for Android's AssetManager: the files packed with the app, here the Assets folder beside the program and,
// as MonoGame for Android packs its built content among the assets, the program's own folder (Content/...).
using System;
using System.IO;

namespace Android.Content.Res
{
    /// <summary>Reads the app's packed files.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager App = new AssetManager();

        private AssetManager()
        {
        }

        /// <summary>Opens the asset for reading; throws FileNotFoundException when there is none.</summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(PathOf(fileName));
        }

        /// <summary>The asset as a file to hand to a player; throws FileNotFoundException when there is none.</summary>
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = PathOf(fileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(fileName);
            }
            return new AssetFileDescriptor(path);
        }

        private static string PathOf(string fileName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
            return File.Exists(path) ? path : Path.Combine(AppContext.BaseDirectory, fileName);
        }
    }
}
