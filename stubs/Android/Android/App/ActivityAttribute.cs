// Stand-in for Xamarin's ActivityAttribute: an activity's entry in the app's manifest.
using System;
using Android.Content.PM;

namespace Android.App
{
    /// <summary>Declares an activity of the app.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        /// <summary>The activity's title.</summary>
        public string Label { get; set; }

        /// <summary>The activity's icon.</summary>
        public string Icon { get; set; }

        /// <summary>How the activity is turned on the screen.</summary>
        public ScreenOrientation ScreenOrientation { get; set; }

        /// <summary>True for the activity started when the app is launched.</summary>
        public bool MainLauncher { get; set; }
    }
}
