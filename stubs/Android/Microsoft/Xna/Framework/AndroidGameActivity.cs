// Stand-in for MonoGame for Android's AndroidGameActivity: the activity a MonoGame game runs in.
using Android.App;
using Android.OS;

namespace Microsoft.Xna.Framework
{
    /// <summary>The activity that hosts the game.</summary>
    public class AndroidGameActivity : Activity
    {
        /// <summary>Makes this activity the game's <c>Game.Activity</c>.</summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Game.Activity = this;
            base.OnCreate(savedInstanceState);
        }
    }
}
