// Stand-in for Android's PackageManager: the installed packages, here the app alone, described by the
// Properties/AndroidManifest.xml beside the program.
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.Content.PM
{
    /// <summary>The installed packages.</summary>
    public class PackageManager : Java.Lang.Object
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private static readonly Lazy<XElement> manifest = new Lazy<XElement>(() =>
            XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root);

        internal static string AppPackageName
        {
            get { return (string)manifest.Value.Attribute("package"); }
        }

        /// <summary>The package's name and version, from the app's manifest.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo(AppPackageName, (string)manifest.Value.Attribute(android + "versionName"));
        }
    }

    /// <summary>What parts of a package's description to read.</summary>
    [Flags]
    public enum PackageInfoFlags
    {
        /// <summary>The package's meta-data.</summary>
        MetaData = 128
    }

    /// <summary>A package's description.</summary>
    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string packageName, string versionName)
        {
            PackageName = packageName;
            VersionName = versionName;
        }

        /// <summary>The package's name.</summary>
        public string PackageName { get; private set; }

        /// <summary>The version shown to users.</summary>
        public string VersionName { get; private set; }
    }

    /// <summary>The running app's description.</summary>
    public class ApplicationInfo : Java.Lang.Object
    {
        internal ApplicationInfo(string packageName)
        {
            PackageName = packageName;
        }

        /// <summary>The app's package name.</summary>
        public string PackageName { get; private set; }
    }
}
