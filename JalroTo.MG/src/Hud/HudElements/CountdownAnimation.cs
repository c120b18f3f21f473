/*
 * Drives a nine-second race-start countdown from engine time. StartCountdown records when the race
 * starts and starts the animation. Each running frame then turns the remaining seconds into a
 * countdown element index and an eased transition fraction for the target, and beeps once per new
 * index.
 */
using Microsoft.Xna.Framework;
using JalroTo.Client.Logic;
using JalroTo.MG.Hud.Elements;
using System;

namespace JalroTo.MG.Hud.HudElements
{
    public class CountdownAnimation : Animation
    {
        private const float ElementMoveTime = 0.15f;
        private const float ElementMoveExponent = 1.5f;
        private readonly CountdownElements target;
        private double engineRaceStartTime;
        private int lastElementIndex = -1;
        private ISailSounds sailSounds;

        public CountdownAnimation(HudRenderInfo renderInfo, CountdownElements target, ISailSounds sailSounds)
            : base(renderInfo)
        {
            if (sailSounds == null)
                throw new ArgumentNullException("sailSounds");

            this.target = target;
            this.sailSounds = sailSounds;
        }

        public void StartCountdown(GameTime engineTime, double engineRaceStartTime)
        {
            this.engineRaceStartTime = engineRaceStartTime;
            this.Start(engineTime);
            // The reset comes after Start, so the first running frame always sees a new index and
            // beeps.
            this.lastElementIndex = -1;
            target.SetCountdownProgress(0, 0);
        }

        protected override void OnRunning(GameTime engineTime)
        {
            base.OnRunning(engineTime);

            double secondsBeforeStart = engineRaceStartTime - engineTime.TotalGameTime.TotalSeconds;

            double fullCountdownTime = 9.0;
            double curCountdownTime = fullCountdownTime - secondsBeforeStart;

            // Whole seconds into the countdown pick the element; 3.5 s before start gives 5.5, so
            // index 5 with a raw fraction of 0.5.
            uint curElementIndex = (uint)curCountdownTime;
            float transitionTime = (float)(curCountdownTime - curElementIndex);

            // The element moves only in the first 0.15 s of each second and then holds; 0.06 s
            // gives 0.4, raised to 1.5 ≈ 0.25.
            float normalizedTransitionTime = MathHelper.Clamp(transitionTime / ElementMoveTime, 0, 1);
            normalizedTransitionTime = (float)Math.Pow(normalizedTransitionTime, ElementMoveExponent);

            target.SetCountdownProgress(curElementIndex, normalizedTransitionTime);

            // Indices 9 and above make no beep, so the beeps stop at the race start time.
            if (lastElementIndex != curElementIndex && curElementIndex < 9)
            {
                lastElementIndex = (int)curElementIndex;

                sailSounds.CountdownBeep();
            }

            // Index 10 is reached one second after the race start time, which ends the animation.
            if (curElementIndex > 9)
            {
                this.Finish(engineTime);
            }
        }
    }
}
