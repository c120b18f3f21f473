// Stand-in for Xamarin.Android's Android.Runtime.ResourceIdManager: the resource ids here are fixed at build time, so there is nothing to update.
namespace Android.Runtime
{
    /// <summary>Called by the Xamarin resource designer classes; resource ids need no update on this platform.</summary>
    public static class ResourceIdManager
    {
        /// <summary>Does nothing: ids are constant.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
