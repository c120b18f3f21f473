// Stand-in for Android's Build: what device the app runs on, here this desktop machine.
using System;
using System.Runtime.InteropServices;

namespace Android.OS
{
    /// <summary>The device's description.</summary>
    public static class Build
    {
        /// <summary>The maker of the device: not known on a desktop.</summary>
        public static string Manufacturer
        {
            get { return "unknown"; }
        }

        /// <summary>The device's name: the machine's name.</summary>
        public static string Model
        {
            get { return Environment.MachineName; }
        }

        /// <summary>The product: the operating system.</summary>
        public static string Product
        {
            get { return RuntimeInformation.OSDescription; }
        }

        /// <summary>The system's version.</summary>
        public static class VERSION
        {
            /// <summary>The system's version: the operating system's.</summary>
            public static string Sdk
            {
                get { return Environment.OSVersion.Version.ToString(); }
            }
        }
    }
}
