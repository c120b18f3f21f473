// Stand-in for Android's Intent: a request to another app, such as viewing a web address.
namespace Android.Content
{
    /// <summary>A request for an action on some data.</summary>
    public class Intent : Java.Lang.Object
    {
        /// <summary>Show the data to the user (a browser for a web address).</summary>
        public const string ActionView = "android.intent.action.VIEW";

        /// <summary>Asks for the action on the address.</summary>
        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>What to do.</summary>
        public string Action { get; private set; }

        /// <summary>What to do it on.</summary>
        public Android.Net.Uri Data { get; private set; }
    }
}
