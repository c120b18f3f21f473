// Stand-in for MonoGame for Android's AndroidGameActivity: the activity a MonoGame game runs in. As on Android, the
// game does not run while another activity covers it: when the game's own thread starts an activity, it waits there
// until this activity is back on top (resumed).
using System.Threading;
using Android.App;
using Android.OS;

namespace Microsoft.Xna.Framework
{
    /// <summary>The activity that hosts the game.</summary>
    public class AndroidGameActivity : Activity
    {
        private readonly ManualResetEventSlim onTop = new ManualResetEventSlim(true);
        private Thread gameThread;

        /// <summary>Makes this activity the game's <c>Game.Activity</c>; the game runs on this thread.</summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Game.Activity = this;
            gameThread = Thread.CurrentThread;
            base.OnCreate(savedInstanceState);
        }

        /// <summary>Another activity covers this one: the game stops.</summary>
        internal void Covered()
        {
            onTop.Reset();
        }

        /// <summary>This activity is resumed on top again: the game goes on.</summary>
        internal void Uncovered()
        {
            onTop.Set();
        }

        /// <summary>On the game's thread, returns only when this activity is on top again.</summary>
        internal void HoldGameWhileCovered()
        {
            if (Thread.CurrentThread == gameThread)
            {
                onTop.Wait();
            }
        }
    }
}
