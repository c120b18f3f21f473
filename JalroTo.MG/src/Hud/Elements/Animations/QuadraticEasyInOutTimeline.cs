/*
 * Quadratic ease-in-out: progress speeds up to 0.5 at half the duration, then slows to reach 1 at
 * its end.
 */
namespace JalroTo.MG.Hud.Elements.Animations
{
    public class QuadraticEasyInOutTimeline : ITimeline
    {
        public double GetValue(double duration, double startTime, double curTime)
        {
            double ts = curTime - startTime;

            double t = ts/(duration/2);
            if (t < 1) return 0.5*t*t;
            t--;
            return -0.5*(t*(t - 2) - 1);
        }
    }
}
