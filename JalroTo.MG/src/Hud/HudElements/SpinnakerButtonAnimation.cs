/*
 * Drives a SpinnakerButton's fade and spin for an on/off transition. Start records the direction
 * and starts the base animation. Each running update reads an eased ratio from a cubic timeline
 * and writes an alpha and a rotation angle to the button. Once the elapsed time reaches Duration,
 * it forces the final ratio of 1 and finishes the animation.
 */
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Elements.Animations;
namespace JalroTo.MG.Hud.HudElements
{
    public class SpinnakerButtonAnimation : Animation
    {
        private readonly SpinnakerButton button;
        /// <summary>
        /// Set by the Start overload before the animation starts, and read on every running update.
        /// </summary>
        private OnOffState transitionKind;
        private readonly ITimeline timeline;
        public double Duration { get; set; }
        public int RotationsCount { get; set; }
        public SpinnakerButtonAnimation(HudRenderInfo renderInfo, SpinnakerButton button)
            : base(renderInfo)
        {
            this.button = button;
            this.timeline = new CubicEasyInOutTimeline();
            RotationsCount = 4;
        }
        /// <summary>
        /// The direction must be stored before Start(gameTime), because Start begins the running
        /// state that reads it.
        /// </summary>
        public void Start(GameTime gameTime, OnOffState transitionKind)
        {
            this.transitionKind = transitionKind;
            Start(gameTime);
        }
        protected override void OnRunning(GameTime engineTime)
        {
            base.OnRunning(engineTime);
            // The timeline gets Duration, the start time and the current time, all in seconds, and
            // returns the eased share of the animation that is done.
            double ratioCompleted = timeline.GetValue(Duration, StartTime.TotalSeconds, engineTime.TotalGameTime.TotalSeconds);

            var seconds = engineTime.TotalGameTime.TotalSeconds - StartTime.TotalSeconds;
            // Past the end, the ratio is forced to 1, so the last frame always lands exactly on
            // the end values.
            if (seconds >= Duration)
            {
                ratioCompleted = 1;
            }

            // With the default of 4 rotations, the full angle is 8π, or about 25.13 radians.
            double fullAngle = RotationsCount * System.Math.PI * 2;
            switch(transitionKind)
            {
                // At a ratio of 0.25 with 4 rotations, Off2On gives alpha 0.25 and angle 2π (one
                // full turn). On2Off gives alpha 0.75 and angle -2π. Any other OnOffState value
                // leaves the button untouched.
                case OnOffState.Off2On:
                    button.AlphaOff2On = (float)ratioCompleted;
                    button.RotationAngle = (float)(ratioCompleted*fullAngle);
                    break;
                case OnOffState.On2Off:
                    button.AlphaOff2On = 1-(float)ratioCompleted;
                    button.RotationAngle = (float)(-ratioCompleted * fullAngle); 
                    break;
            }


            // Finish runs after the final values have been written, so the last frame is drawn at
            // ratio 1. Later updates are then ignored until the next Start.
            if (seconds >= Duration)
            {
                Finish(engineTime);
            }
        }
    }
}
