// Stand-in for Android's screen orientations, named in an activity's attribute.
namespace Android.Content.PM
{
    /// <summary>How an activity is turned on the screen.</summary>
    public enum ScreenOrientation
    {
        /// <summary>Wider than high.</summary>
        Landscape = 0
    }
}
