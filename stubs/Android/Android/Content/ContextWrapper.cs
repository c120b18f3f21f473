// Stand-in for Android's ContextWrapper, a context that hands its work to a base context.
namespace Android.Content
{
    /// <summary>A context over a base context.</summary>
    public class ContextWrapper : Context
    {
        private static readonly Context appContext = new ContextWrapper();

        /// <summary>The context this one wraps: the app's own.</summary>
        public Context BaseContext
        {
            get { return appContext; }
        }
    }
}
