/*
 * Event data for a tap gesture; it adds the tap position to the game time and touch id that
 * TouchEventArgs keeps, and ToString prints only that position.
 */
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud.Gestures.Recognize;

namespace JalroTo.MG.Hud.Gestures
{
    public class TapEventArgs : TouchEventArgs
    {
        private readonly Vector2 tapPoint;

        public TapEventArgs(GameTime gameTime, int touchId, Vector2 tapPoint) : base(gameTime, touchId)
        {
            this.tapPoint = tapPoint;
        }

        public Vector2 TapPoint
        {
            get { return tapPoint; }
        }

        public override string ToString()
        {
            return string.Format("[TapEventArgs: TapPoint={0}]", TapPoint);
        }
    }
}
