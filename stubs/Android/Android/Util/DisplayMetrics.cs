// Stand-in for Android's DisplayMetrics: the screen's size and density.
namespace Android.Util
{
    /// <summary>The screen's size in pixels and its density.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        internal DisplayMetrics(int widthPixels, int heightPixels, float density)
        {
            WidthPixels = widthPixels;
            HeightPixels = heightPixels;
            Density = density;
        }

        /// <summary>The screen's width in pixels.</summary>
        public int WidthPixels { get; private set; }

        /// <summary>The screen's height in pixels.</summary>
        public int HeightPixels { get; private set; }

        /// <summary>Pixels per density-independent pixel (1 at 160 dpi).</summary>
        public float Density { get; private set; }
    }
}
