namespace JalroTo.MG.Hud.Gestures.Recognize
{
    /// <summary>
    /// Gesture kinds with the touch phases that begin, step and end each one.
    /// </summary>
    public enum GestureType
    {
        /// <summary>
        /// unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// Tap * 1
        /// </summary>
        Tap,
        /// <summary>
        /// Start: Touch
        /// End: Up
        /// </summary>
        LongPress,
        /// <summary>
        /// Start: Touch
        /// Step: Move
        /// End: Up
        /// </summary>
        Drag,
        /// <summary>
        /// touchcount=2
        /// Start: Down
        /// Step: Move
        /// End: Up
        /// </summary>
        Pinch,
    }
}
