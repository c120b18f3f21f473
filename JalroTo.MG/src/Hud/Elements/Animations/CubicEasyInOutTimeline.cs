/*
 * Maps elapsed time within a duration to a cubic ease-in-out curve that speeds up in the first
 * half and slows in the second; elapsed d/2 gives exactly 0.5.
 */
namespace JalroTo.MG.Hud.Elements.Animations
{
    public class CubicEasyInOutTimeline : ITimeline
    {
        public double GetValue(double duration, double startTime, double curTime)
        {
            double t = curTime - startTime;
            double b = 0;
            double c = 1;
            double d = duration;

            t /= d/2;
            if (t < 1) return c/2*t*t*t + b;

            t -= 2;
            return c/2*(t*t*t + 2) + b;
        }
    }
}
