// Stand-in for Android's own resource ids (android.R), of which the app uses two spinner item layouts.
namespace Android
{
    /// <summary>Android's own resources.</summary>
    public sealed class Resource
    {
        /// <summary>Android's layouts.</summary>
        public sealed class Layout
        {
            /// <summary>A spinner's shown item.</summary>
            public const int SimpleSpinnerItem = 17367048;

            /// <summary>An item of a spinner's drop-down list.</summary>
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}
