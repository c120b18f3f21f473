// Stand-in for MonoGame for Android's static Game.Activity (the activity the game runs in), which DesktopGL lacks.
// It is a C# 14 static extension member in the global namespace, so Microsoft.Xna.Framework.Game.Activity compiles
// wherever Game is named.

/// <summary>Adds MonoGame for Android's <c>Game.Activity</c> to DesktopGL's Game.</summary>
public static class GameActivityExtensions
{
    private static volatile Microsoft.Xna.Framework.AndroidGameActivity activity;

    extension(Microsoft.Xna.Framework.Game)
    {
        /// <summary>The activity the game runs in; AndroidGameActivity.OnCreate sets it.</summary>
        public static Microsoft.Xna.Framework.AndroidGameActivity Activity
        {
            get { return activity; }
            set { activity = value; }
        }
    }
}
