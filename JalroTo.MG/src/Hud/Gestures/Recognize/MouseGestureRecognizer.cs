/*
 * Turns per-frame mouse state into touch-style gesture input, so the left button can drive the
 * same drag and tap recognition as a touch screen. Each Process call works out a touch phase from
 * how the left button changed since the previous call. It pairs that phase with the cursor
 * position under one fixed id and passes the result to a wrapped DragTapGestureRecognizer. Calls
 * must come in frame order, because the button state carried between them decides the phase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using JalroTo.MG.Platform;

namespace JalroTo.MG.Hud.Gestures.Recognize
{
    public class MouseGestureRecognizer
    {
        /// <summary>
        /// The one touch id used for all mouse input, so the recognizer sees the mouse as a single
        /// pointer.
        /// </summary>
        private const int DefaultMouseGestureId = -42;

        private readonly DragTapGestureRecognizer recognizer;
        private bool isPrevLeftPressed;

        public MouseGestureRecognizer(ScreenDensity screenDensity)
        {
            recognizer = new DragTapGestureRecognizer(screenDensity);
        }

        public RecognizeGestureResult Process(GameTime gameTime, MouseState mouseState)
        {
            var curTouchLocation = ProcessCurTouch(mouseState);
            var input = new GestureInput(DefaultMouseGestureId, new Vector2(mouseState.X, mouseState.Y), curTouchLocation);
            return recognizer.Process(gameTime, input);
        }

        /// <summary>
        /// Edge detection on the left button: up then down gives Pressed, down then down gives
        /// Moved, down then up gives Released, and up then up gives Invalid. isPrevLeftPressed
        /// carries the state to the next call.
        /// </summary>
        private TouchLocationState ProcessCurTouch(MouseState mouseState)
        {
            if (isPrevLeftPressed)
            {
                if (mouseState.LeftButton == ButtonState.Released)
                {
                    isPrevLeftPressed = false;
                    return TouchLocationState.Released;
                }

                return TouchLocationState.Moved;
            }
            else
            {
                if (mouseState.LeftButton == ButtonState.Pressed)
                {
                    isPrevLeftPressed = true;
                    return TouchLocationState.Pressed;
                }

                return TouchLocationState.Invalid;
            }
        }
    }
}
