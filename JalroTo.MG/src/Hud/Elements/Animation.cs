/*
 * Runs a small state machine that turns Start, Update and Finish calls into OnStart, OnRunning and
 * OnFinish hooks for subclasses. Each public entry point only forwards an event to ProcessEvent,
 * which acts on it only in the matching state. While not started, only Start acts. While running,
 * Update and Finish act and a second Start is ignored. The game time at Start is kept so
 * subclasses can measure elapsed time from it.
 */
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud.Elements
{
    public abstract class Animation : BaseElement
    {
        public enum AnimationState
        {
            NotStarted,
            Running
        }

        private enum AnimationEvent
        {
            Start,
            Update,
            Finish
        }

        /// <summary>
        /// Starts as NotStarted, so Update and Finish calls do nothing until Start has run.
        /// </summary>
        private AnimationState state = AnimationState.NotStarted;
        /// <summary>
        /// Holds TotalGameTime from the Start event; it is reset to zero on Finish.
        /// </summary>
        private System.TimeSpan startTime;

        protected Animation(HudRenderInfo renderInfo)
            : base(renderInfo)
        {
        }

        public void Start(GameTime gameTime)
        {
            ProcessEvent(AnimationEvent.Start, gameTime);
        }

        public void Finish(GameTime gameTime)
        {
            ProcessEvent(AnimationEvent.Finish, gameTime);

        }

        public override void Update(GameTime gameTime)
        {
            ProcessEvent(AnimationEvent.Update, gameTime);
        }

        /// <summary>
        /// Events that have no case in the current state fall through the inner switch and change
        /// nothing. For example, Update before Start does not call OnRunning.
        /// </summary>
        private void ProcessEvent(AnimationEvent evt, GameTime gameTime)
        {
            switch (state)
            {
                case AnimationState.NotStarted:
                    switch (evt)
                    {
                        case AnimationEvent.Start:
                            {
                                // The start time and state are set before OnStart, so the hook
                                // already sees a valid StartTime. A Finish called from inside the
                                // hook is also handled as Running.
                                startTime = gameTime.TotalGameTime;
                                state = AnimationState.Running;
                                OnStart(gameTime);
                                break;
                            }
                    }
                    break;
                case AnimationState.Running:
                    switch (evt)
                    {
                        case AnimationEvent.Update:
                            {
                                OnRunning(gameTime);
                                break;
                            }
                        case AnimationEvent.Finish:
                            {
                                // Clearing the state lets a later Start begin the animation again
                                // with a fresh start time.
                                startTime = System.TimeSpan.Zero;
                                state = AnimationState.NotStarted;
                                OnFinish(gameTime);
                                break;
                            }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws nothing, so an animation placed in the element tree only reacts to Update.
        /// </summary>
        public override void Draw(DrawElementContext context)
        {
        }

        protected virtual void OnStart(GameTime engineTime)
        {

        }

        protected virtual void OnRunning(GameTime engineTime)
        {

        }

        protected virtual void OnFinish(GameTime engineTime)
        {

        }

        /// <summary>
        /// Read-only to subclasses, which compare it with the current TotalGameTime to get elapsed
        /// time.
        /// </summary>
        protected System.TimeSpan StartTime { get { return startTime; } }
    }
}
