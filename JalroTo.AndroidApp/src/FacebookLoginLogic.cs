// Stand-in for Facebook sign-in (no Facebook SDK here): it says sign-in is unavailable and signs nobody in.
using Android.App;
using Android.Widget;

namespace JalroTo.AndroidApp
{
    /// <summary>
    /// Facebook sign-in. This build has no Facebook SDK, so it tells the player that Facebook
    /// sign-in is unavailable and signs nobody in.
    /// </summary>
    public static class FacebookLoginLogic
    {
        /// <summary>
        /// Starts Facebook sign-in from the activity.
        /// </summary>
        public static void FacebookLogin(Activity activity)
        {
            Toast.MakeText(activity, "Facebook login is not available", ToastLength.Long).Show();
        }
    }
}
