/*
 * Value type for one touch point fed to gesture recognition, holding its touch identifier,
 * position and touch state, all set by the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace JalroTo.MG.Hud.Gestures.Recognize
{
    public struct GestureInput
    {
        public int Id;
        public Vector2 Position;
        public TouchLocationState State;

        public GestureInput(int id, Vector2 position, TouchLocationState touchState)
        {
            this.Id = id;
            this.Position = position;
            this.State = touchState;
        }
    }
}
