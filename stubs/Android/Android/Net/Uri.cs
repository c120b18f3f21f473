// Stand-in for Android's Uri: an address such as a web page's.
namespace Android.Net
{
    /// <summary>An address.</summary>
    public class Uri : Java.Lang.Object
    {
        private Uri(string text)
            : base(text)
        {
        }

        /// <summary>The address written in the text.</summary>
        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }
    }
}
