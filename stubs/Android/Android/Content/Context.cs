// Stand-in for Android's Context: the app's access to its package, preferences, assets, resources, system services
// and other activities. There is one app on this device, so every context shares them.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>The app's environment.</summary>
    public abstract class Context : Java.Lang.Object
    {
        private static readonly Vibrator vibrator = new Vibrator();

        /// <summary>The installed packages.</summary>
        public PackageManager PackageManager
        {
            get { return new PackageManager(); }
        }

        /// <summary>This app's package.</summary>
        public ApplicationInfo ApplicationInfo
        {
            get { return new ApplicationInfo(PackageManager.AppPackageName); }
        }

        /// <summary>The app's files in its Assets folder.</summary>
        public AssetManager Assets
        {
            get { return AssetManager.App; }
        }

        /// <summary>The app's strings, ids and the screen's metrics.</summary>
        public Resources Resources
        {
            get { return Resources.App; }
        }

        /// <summary>The preferences file of that name, the same one for every context; changes persist on Commit.</summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Get(name);
        }

        /// <summary>The system service of that name: "vibrator" gives the Vibrator.</summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            return name == "vibrator" ? vibrator : null;
        }

        /// <summary>Starts what the intent asks for; this device has no other app, so it prints the request.</summary>
        public void StartActivity(Intent intent)
        {
            Console.WriteLine("[device] " + (intent.Action == Intent.ActionView ? "open " : intent.Action + " ") + intent.Data);
        }

        /// <summary>Creates the activity of that type and starts it on top of the screen.</summary>
        public void StartActivity(Type type)
        {
            Activity.Launch(type);
        }
    }
}
