/*
 * Base for touch events. It holds the frame time and touch id, both fixed at construction, plus a
 * settable IsProcessed flag.
 */
using System;
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud.Gestures
{
    public abstract class TouchEventArgs : EventArgs
    {
        private readonly GameTime gameTime;
        private readonly int touchId;

        protected TouchEventArgs(GameTime gameTime, int touchId)
        {
            this.gameTime = gameTime;
            this.touchId = touchId;
        }

        /// <summary>
        /// Starts false. Handlers set it, as the HUD buttons' drag handlers do when they claim a
        /// drag.
        /// </summary>
        public virtual Boolean IsProcessed { get; set; }

        public GameTime GameTime
        {
            get
            {
                return gameTime;
            }
        }

        public int TouchId
        {
            get
            {
                return touchId;
            }
        }
    }
}
