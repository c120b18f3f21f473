// Stand-in for the Android system's part in launching the app, and no more: it finds the app's launcher activity (the
// one marked [Activity(MainLauncher = true)]), creates it and calls its lifecycle, with the device's console screen,
// keyboard and log running. On DesktopGL, Game.Run() returns only when the game's window closes, so the launcher's
// OnCreate, which runs the game, returns then; the host then finishes the activity (OnPause, OnStop, OnDestroy).
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Device;

namespace AndroidHost
{
    /// <summary>Launches the app as Android does.</summary>
    public static class Program
    {
        /// <summary>Starts the app's launcher activity; returns when it has finished.</summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var launcher = Assembly.Load("JalroTo.AndroidApp").GetTypes()
                .Single(t => t.GetCustomAttributes<ActivityAttribute>().Any(a => a.MainLauncher));
            Logcat.Start();
            Keyboard.Start();
            var activity = (Activity)Activator.CreateInstance(launcher);
            Screen.Open(activity);
            activity.PerformCreate(null);
            activity.Finish();
        }
    }
}
