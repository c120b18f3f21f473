/*
 * Eases progress in cubically. It returns 0 before startTime and 1 once duration has elapsed.
 * Otherwise it returns (elapsed/duration)^3, so halfway gives 0.125.
 */
using System;

namespace JalroTo.MG.Hud.Elements.Animations
{
    public class EaseInTimeline : ITimeline
    {
        #region ITimeline Members

        public double GetValue(double duration, double startTime, double curTime)
        {
            if (curTime <= startTime)
                return 0;
            var time = curTime - startTime;
            if (time >= duration)
                return 1;
            return Math.Pow((time/duration), 3);
        }

        #endregion
    }
}
