/*
 * Carries one two-finger pinch sample for touch handling: the start and current positions of both
 * fingers, the touch state and a scale factor derived from them. The start distance is fixed once
 * in the constructor, and Scale compares the current finger distance against it on every read.
 */
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud.Gestures
{
    public class PinchEventArgs : TouchEventArgs
    {
        private readonly TouchState state;
        private readonly Vector2 finger1, finger2;
        private readonly Vector2 finger1Start, finger2Start;
        private readonly float startDistance;

        public PinchEventArgs (GameTime gameTime, int touchId, TouchState state, 
            Vector2 finger1Start, Vector2 finger2Start, Vector2 finger1, Vector2 finger2)
            : base(gameTime, touchId)
        {
            this.state = state;
            this.finger1 = finger1;
            this.finger2 = finger2;
            this.finger1Start = finger1Start;
            this.finger2Start = finger2Start;
            startDistance = (finger2Start - finger1Start).Length ();
        }

        public Vector2 Finger1Start
        {
            get { return finger1Start; }
        }

        public Vector2 Finger2Start
        {
            get { return finger2Start; }
        }

        public Vector2 Finger1
        {
            get { return finger1; }
        }

        public Vector2 Finger2
        {
            get { return finger2; }
        }

        public TouchState TouchState
        {
            get { return state; }
        }

        /// <summary>
        /// Ratio of the current finger distance to the start distance. For example, fingers 100
        /// apart at the start and 150 apart now give 1.5, while 50 apart now gives 0.5. When both
        /// start points are the same, startDistance is zero and the float division yields infinity,
        /// or NaN if the current distance is zero as well.
        /// </summary>
        public float Scale
        {
            get {                
                float distance = (finger2 - finger1).Length ();
                return distance / startDistance;
            }
        }
    }
}
