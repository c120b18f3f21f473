/*
 * Turns a stream of single-touch inputs into tap and drag results through a three-state machine.
 * Process is fed one GestureInput at a time. A press records the touch id and start point and
 * reports a tap at once. A move past a density-scaled distance then starts a drag, and later moves
 * and the release report drag progress and finish. IsReady and IsAttachToGesture let a caller see
 * whether the recognizer is free and which touch id it is following.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using JalroTo.MG.Platform;

namespace JalroTo.MG.Hud.Gestures.Recognize
{
    public class DragTapGestureRecognizer
    {
        private readonly ScreenDensity screenDensity;
        /// <summary>
        /// Multiplied by the screen density in IsPassMoveTolerance to get the move threshold in
        /// pixels.
        /// </summary>
        private float toleranceDip; // in dip

        private enum InternalFSMState {
            Idle,
            WaitMove,
            InDrag
        }
        /// <summary>
        /// Starts as Idle, the enum's default value, so a new recognizer accepts a press right
        /// away.
        /// </summary>
        private InternalFSMState state;
        private int curGestureId;
        private Vector2 startPoint;

        public DragTapGestureRecognizer (ScreenDensity screenDensity)
        {
            this.screenDensity = screenDensity;
        }

        public RecognizeGestureResult Process (GameTime gameTime, GestureInput input)
        {
            switch (state) {
            case InternalFSMState.Idle:
                if (input.State == TouchLocationState.Pressed) {
                    curGestureId = input.Id;
                    startPoint = input.Position;
                    state = InternalFSMState.WaitMove;

                    // The tap is reported on the press itself, before it is known whether the
                    // touch becomes a drag, so every drag is preceded by a tap result for the same
                    // touch.
                    return new RecognizeGestureResult (new TapEventArgs (gameTime, input.Id, input.Position), GestureType.Tap);
                }
                break;

            case InternalFSMState.WaitMove:
                // Throws InvalidOperationException if the input comes from a different touch id
                // than the one captured on press.
                ValidateGestureId (input);
                switch (input.State) {
                case TouchLocationState.Moved:
                    if (IsPassMoveTolerance (startPoint, input.Position)) {
                        state = InternalFSMState.InDrag;
                        return new RecognizeGestureResult (new DragEventArgs (
                            gameTime, input.Id, TouchState.Start,
                            startPoint, input.Position),
                            GestureType.Drag);
                    }
                    break;
                // A release before the move threshold is passed ends the gesture without a further
                // result, and Process then returns NotRecognized.
                case TouchLocationState.Released:
                    state = InternalFSMState.Idle;
                    break;
                }
                break;

            case InternalFSMState.InDrag:
                ValidateGestureId (input);
                    
                switch (input.State) {
                case TouchLocationState.Moved:
                    return new RecognizeGestureResult (new DragEventArgs (
                        gameTime, input.Id, TouchState.InProgress,
                        startPoint, input.Position),
                        GestureType.Drag);

                // Release sends the Finished drag and frees the recognizer in the same call.
                case TouchLocationState.Released:
                    state = InternalFSMState.Idle;
                    return new RecognizeGestureResult (new DragEventArgs (
                        gameTime, input.Id, TouchState.Finished,
                        startPoint, input.Position), GestureType.Drag);
                }
                break;
            }

            return RecognizeGestureResult.NotRecognized;
        }

        private void ValidateGestureId (GestureInput input)
        {
            if (input.Id != curGestureId) {
                throw new InvalidOperationException ("Invalid gesture id. Use another recognizer");
            }
        }

        /// <summary>
        /// Compares the straight-line distance from the press point with the scaled tolerance. For
        /// example, toleranceDip 8 at density 2 needs at least 16 pixels. A distance exactly equal
        /// to the tolerance counts as passed.
        /// </summary>
        private bool IsPassMoveTolerance (Vector2 beginPoint, Vector2 endPoint)
        {
            float dist = (endPoint - beginPoint).Length ();
            float tolerance = toleranceDip * screenDensity.Density;
            return dist >= tolerance;
        }

        public bool IsReady
        {
        get { return state == InternalFSMState.Idle; }
        }

        /// <summary>
        /// True only while a gesture is in progress and belongs to the given touch id; an idle
        /// recognizer matches no id, not even the last one it handled.
        /// </summary>
        public bool IsAttachToGesture (int gestureId)
        {
            return !IsReady && curGestureId == gestureId;
        }
    }
}
