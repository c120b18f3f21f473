namespace JalroTo.MG.Hud.Gestures
{
    /// <summary>
    /// State of touch event
    /// </summary>
    public enum TouchState
    {
        /// <summary>
        /// Event starter
        /// </summary>
        Start,
        /// <summary>
        /// Move or other event continue events
        /// </summary>
        InProgress,
        /// <summary>
        /// Release or other event finisher
        /// </summary>
        Finished
    }
}
