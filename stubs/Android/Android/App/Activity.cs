// Stand-in for Android's Activity: one screen of the app, with its lifecycle, its views from a layout, and the start
// and finish of activities on top of one another.
using System;
using Android.Content;
using Android.Device;
using Android.OS;
using Android.Views;
using Microsoft.Xna.Framework;

namespace Android.App
{
    /// <summary>A screen of the app.</summary>
    public class Activity : ContextWrapper
    {
        private View content;

        /// <summary>Builds views from the app's layouts.</summary>
        public LayoutInflater LayoutInflater
        {
            get { return new LayoutInflater(); }
        }

        internal View Content
        {
            get { return content; }
        }

        /// <summary>The activity is created.</summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>The activity becomes visible.</summary>
        protected virtual void OnStart()
        {
        }

        /// <summary>The activity comes on top and takes the user's input.</summary>
        protected virtual void OnResume()
        {
        }

        /// <summary>The activity leaves the top.</summary>
        protected virtual void OnPause()
        {
        }

        /// <summary>The activity is no longer visible.</summary>
        protected virtual void OnStop()
        {
        }

        /// <summary>The activity ends.</summary>
        protected virtual void OnDestroy()
        {
        }

        /// <summary>Shows the views of the layout with that id.</summary>
        public void SetContentView(int layoutResID)
        {
            content = LayoutInflater.Inflate(layoutResID, null);
        }

        /// <summary>The shown view with that id, as T, or null.</summary>
        public T FindViewById<T>(int id) where T : View
        {
            return content == null ? null : content.FindViewById<T>(id);
        }

        /// <summary>Ends the activity; the one below it comes back on top.</summary>
        public void Finish()
        {
            OnPause();
            Screen.Close(this);
            var below = Screen.TopActivity;
            if (below != null)
            {
                below.OnStart();
                below.OnResume();
                var game = below as AndroidGameActivity;
                if (game != null)
                {
                    game.Uncovered();
                }
            }
            OnStop();
            OnDestroy();
        }

        /// <summary>Calls OnCreate, as Android does for a new activity.</summary>
        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Creates an activity of that type and starts it on top of the current one, as Android does; a game's thread
        /// waits here while its activity is covered.
        /// </summary>
        internal static void Launch(Type type)
        {
            var covered = Screen.TopActivity;
            var game = covered as AndroidGameActivity;
            if (game != null)
            {
                game.Covered();
            }
            if (covered != null)
            {
                covered.OnPause();
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            if (covered != null)
            {
                covered.OnStop();
            }
            Screen.Open(activity);
            if (game != null)
            {
                game.HoldGameWhileCovered();
            }
        }
    }
}
