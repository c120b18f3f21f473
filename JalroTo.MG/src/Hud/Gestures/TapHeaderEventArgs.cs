/*
 * Carries the tap position and the header column index of a touch, along with the game time and
 * touch id passed to the base event args.
 */
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud.Gestures
{
    public class TapHeaderEventArgs : TouchEventArgs
    {
        private readonly Vector2 tapPoint;
        private readonly int column;

        public TapHeaderEventArgs(GameTime gameTime, int touchId, Vector2 tapPoint, int column) : base(gameTime, touchId)
        {
            this.tapPoint = tapPoint;
            this.column = column;
        }

        public Vector2 TapPoint
        {
            get
            {
                return tapPoint;
            }
        }

        public int TapColumn
        {
            get
            {
                return column;
            }
        }
    }
}
