namespace JalroTo.MG.Hud.Elements.Animations
{
    /// <summary>
    /// Maps elapsed animation time to progress between 0 and 1.
    /// </summary>
    public interface ITimeline
    {
        /// <summary>
		/// Time of event since started
		/// </summary>
		/// <param name="duration">Duration in seconds</param>
		/// <param name="startTime">Start of animation</param>
		/// <param name="curTime">Current time of the animation</param>
		/// <returns>Value from 0 to 1</returns>
		double GetValue(double duration, double startTime, double curTime);
    }
}
