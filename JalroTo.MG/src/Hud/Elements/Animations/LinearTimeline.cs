/*
 * Returns the elapsed fraction of the duration, 0 at or before the start and 1 at or after the
 * end; 1 second into 4 gives 0.25.
 */
namespace JalroTo.MG.Hud.Elements.Animations
{
    public class LinearTimeline : ITimeline
    {
        public double GetValue(double duration, double startTime, double curTime)
        {
            if (curTime <= startTime)
                return 0;

            var passedTime = curTime - startTime;

            if (passedTime >= duration)
                return 1;

            return passedTime / duration;
        }
    }
}
