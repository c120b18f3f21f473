// Stand-in for Android's Vibrator. A desktop has no vibration motor: vibrating does nothing.
namespace Android.OS
{
    /// <summary>The device's vibration motor.</summary>
    public class Vibrator : Java.Lang.Object
    {
        /// <summary>Vibrates for that many milliseconds.</summary>
        public void Vibrate(long milliseconds)
        {
        }
    }
}
