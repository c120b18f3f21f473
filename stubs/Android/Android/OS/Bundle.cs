// Stand-in for Android's Bundle: the state an activity saved, handed back to OnCreate (none here: activities start
// fresh).
namespace Android.OS
{
    /// <summary>An activity's saved state.</summary>
    public class Bundle : Java.Lang.Object
    {
    }
}
