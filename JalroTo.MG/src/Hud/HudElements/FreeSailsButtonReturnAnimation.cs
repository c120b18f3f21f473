/*
 * Slides a FreeSailsButton's normalized offset back toward zero over a short, timeline-driven
 * span. Duration defaults to 0.1 seconds and the timeline is linear.
 */
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Elements.Animations;

namespace JalroTo.MG.Hud.HudElements
{
    public class FreeSailsButtonReturnAnimation : Animation
    {
        private readonly FreeSailsButton freeSailsButton;
        private float startButtonOffset;

        /// <summary>
        /// Animation length in seconds
        /// </summary>
        public float Duration { get; set; }

        public ITimeline Timeline { get; set; }
        

        public FreeSailsButtonReturnAnimation(HudRenderInfo renderInfo, FreeSailsButton freeSailsButton) : base(renderInfo)
        {
            this.freeSailsButton = freeSailsButton;
            Timeline = new LinearTimeline();

            Duration = 0.1f;
        }

        protected override void OnStart(GameTime engineTime)
        {
            base.OnStart(engineTime);
            // The starting offset is captured once at start, so each frame subtracts progress from
            // this fixed value and not from the value set in the last frame.
            startButtonOffset = freeSailsButton.NormalizedButtonOffset;
        }

        protected override void OnRunning(GameTime engineTime)
        {
            base.OnRunning(engineTime);

            var progress = Timeline.GetValue(Duration, StartTime.TotalSeconds, engineTime.TotalGameTime.TotalSeconds);


            // The offset drops as the timeline value grows. Once it reaches zero or below the
            // animation finishes, even if the subtraction overshoots into a negative offset.
            freeSailsButton.NormalizedButtonOffset = startButtonOffset - (float) progress;

            if (freeSailsButton.NormalizedButtonOffset <= 0)
            {
                Finish(engineTime);
            }
        }
    }
}
